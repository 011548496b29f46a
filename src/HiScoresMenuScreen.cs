/*
 * Shows the high-score table as a full screen. It loads a background texture and a gradient
 * texture, then each frame draws one shaded row per saved score: a right-aligned rank, the gamer
 * tag and a right-aligned score, all faded by the transition alpha. The row passed to the
 * constructor as the new high score is tinted cyan and blinks on a timer that Draw itself
 * advances. Both the single menu entry and the cancel action load a fresh background and main menu
 * through the loading screen. LoadContent must run before Draw, because Draw uses both textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AvatarRailPanic
{
	class HiScoresMenuScreen: MenuScreen
	{
		// time 経過時間（秒）
		//
		private float time = 0;

		private ContentManager content;
		private Texture2D texBackground;
		private Texture2D texItem;

		/// <summary>
		/// Row of the score just entered, from 0 to one below HiScoresSaveLoad.MaxHiScore. A value
		/// of -1 means there is no new score, which freezes the blink timer and draws every row
		/// normally.
		/// </summary>
		private int indexNewHiScore;

		// タイマー
		//
		private TimeSpan timerBlinkButton;


		//
		public HiScoresMenuScreen(int index_new_hiscore): base(Strings.HiScores)
		{
			IsPopup = false;

			menuTitleVisible = true;
			transitionEntry = false;
			boxEntries = false;

			// Entries
			//

			// この画面からメインメニューに遷移するボタンを作成します。
			//
			MenuEntry entryReturnToMainMenu = new MenuEntry(Strings.ReturnToMainMenu);
			// The OnCancel shown below takes only a PlayerIndex, so this delegate binds to an
			// inherited overload with the (object, PlayerIndexEventArgs) signature.
			entryReturnToMainMenu.Selected +=
				new EventHandler<PlayerIndexEventArgs>(OnCancel);
			MenuEntries.Add(entryReturnToMainMenu);
			
			// ページ上の座標
			//
			positionTitle = new Vector2(0.5f, 80);
			positionEntry = new Vector2(0.5f, 640);

			// 遷移にかかる時間を指定します。
			//
			TransitionOnTime = TimeSpan.FromSeconds(0.6);
			TransitionOffTime = TimeSpan.FromSeconds(0.6);


			// HiScore
			//
			indexNewHiScore = index_new_hiscore;
		}

		// LoadContent
		// このメニュー画面で使用するコンテンツを読み込んでいます。
		//
		public override void LoadContent()
		{
			if (content == null)
			{
				// Created once and kept, so reloading the screen reuses the same manager;
				// UnloadContent frees everything it loaded.
				content = new ContentManager(ScreenManager.Game.Services, "Content");
			}

			texBackground = content.Load<Texture2D>("Textures\\screen_background_hiscores");
			texItem = content.Load<Texture2D>("Textures\\screen_gradient");
		}

		// UnloadContent
		//
		public override void UnloadContent()
		{
			content.Unload();
		}

		// Release
		//
		public override void Release()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// Dispose
		//
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				// The null checks and resets make a repeated Release dispose nothing twice.
				if (texBackground != null)
				{
					texBackground.Dispose();
					texBackground = null;
				}
				if (texItem != null)
				{
					texItem.Dispose();
					texItem = null;
				}
			}
		}

		// メニューの項目を選択したときのイベントです。
		//
		private void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen());
		}

		// Cancel 
		//
		protected override void OnCancel(PlayerIndex playerIndex)
		{
			// この画面からメインメニューに遷移します。
			//
			LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen());
		}

		// Draw
		//
		public override void Draw(GameTime gameTime)
		{
			time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			// グラフィックデバイス情報を取得する準備
			// 取得する情報の前置きのようなものをします。
			//
			//
			SpriteBatch sprite_batch = ScreenManager.SpriteBatch;
			SpriteFont sprite_font = ScreenManager.fontMessageBox;
			// The viewport gives the full-screen background rectangle and the text scale, width /
			// 1280. A width of 1280 gives 1.0 and 640 gives 0.5; the scale affects glyphs and
			// shadow offsets, not the fixed row positions.
			Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
			//
			Rectangle viewport_rectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);
			//
			float scale = (float)ScreenManager.GraphicsDevice.Viewport.Width /
				1280;


			// Text/Draw
			//
			string text = "";
			Vector2 position = Vector2.Zero;

			// Row pitch: each row moves Y down by 45, and the shaded box is (int)(45 / 1.2) = 37
			// px tall.
			float font_height_size = 45;
			Vector2 text_origin = Vector2.Zero;

			// Color
			//
			Color white256_color = Color.White * TransitionAlpha;

			Color black256_color = Color.Black * TransitionAlpha;

			// The row box is drawn at a third of the transition alpha and its underline at half.
			Color a33_white256_color = Color.White * (TransitionAlpha / 3f);
			Color a50_white256_color = Color.White * (TransitionAlpha / 2f);


			// Colour for the new-score row only.
			Color cyan256_color = new Color(23, 255, 255) * TransitionAlpha;


			//
			// 各描画
			//

			// Transition(Fade In/Out)
			ScreenManager.FadeBackBufferToBlack(TransitionAlpha);
			
			// Blink
			double blink_out = 800f;
			// The new-score row is visible only while the timer is strictly between 400 and 800
			// ms, the first half of each 800 ms cycle, and hidden for the other half.
			double blink_out2 = 800f / 2f;
			// The timer moves only here, by each frame's elapsed time, so the blink speed follows
			// Draw calls.
			if (indexNewHiScore != -1)
			{
				// タイマーを進行させる
				this.timerBlinkButton = this.timerBlinkButton - gameTime.ElapsedGameTime;

				// タイマーが切れたら、新たに設定する
				if (timerBlinkButton.TotalMilliseconds <= 0)
				{
					timerBlinkButton = TimeSpan.FromMilliseconds(blink_out);
				}
			}


			sprite_batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			// Background
			sprite_batch.Draw(texBackground, viewport_rectangle, white256_color);


			// Scores
			//
			position.Y = 140;

			// Every slot up to MaxHiScore is drawn, so ScreenManager.hiScores must hold at least
			// that many entries.
			for (int i = 0; i < HiScoresSaveLoad.MaxHiScore; i++)
			{
				position.X = 370;


				int change_pitch = 0;
				int change_distance = 0;


				int pitchHeight = (int)(font_height_size / 1.2f) + change_distance * 2;
				// With both change values at zero, the box spans x 250 to 1030 and runs 37 px down
				// from row Y - 3. The next rectangle is a 2 px line just under it.
				Rectangle rectangleItem = new Rectangle((int)(position.X - 120) - change_pitch, (int)(position.Y - 3) - change_distance, 780 + change_pitch * 2, pitchHeight);

				sprite_batch.Draw(texItem, rectangleItem, a33_white256_color);

				rectangleItem = new Rectangle((int)(position.X - 120) - change_pitch, (int)(position.Y - 3) - change_distance + pitchHeight, 780 + change_pitch * 2, 2);
				sprite_batch.Draw(texItem, rectangleItem, a50_white256_color);



				// Rows other than the new score always draw text. The new-score row draws only in
				// the visible half of the blink, while its box above stays drawn either way.
				if ((indexNewHiScore != i) ||
					(indexNewHiScore == i &&
						(timerBlinkButton.TotalMilliseconds > blink_out2 &&
						 timerBlinkButton.TotalMilliseconds < blink_out))
					)
				{


					// Position
					//
					Color textColor;
					if (indexNewHiScore == i) textColor = cyan256_color;
					else textColor = white256_color;


					// No.
					//
					text = (i + 1).ToString("##") + ".";
					// Using the full text width as origin right-aligns the rank at x 370, so "10."
					// ends where "1." ends.
					text_origin = new Vector2(sprite_font.MeasureString(text).X, 0);

					// Shadow
					sprite_batch.DrawString(sprite_font, text, position  + new Vector2(1 * scale, 1 * scale),
																black256_color, 0,
																text_origin, scale, SpriteEffects.None, 0);
					// Front
					sprite_batch.DrawString(sprite_font, text, position,
																textColor, 0,
																text_origin, scale, SpriteEffects.None, 0);


					// GamerTag
					//
					position.X += 60;
					// The gamer tag is left-aligned at x 430.
					text_origin = Vector2.Zero;
					text = ScreenManager.hiScores[i].gamerTag;
					// Shadow
					sprite_batch.DrawString(sprite_font, text, position + new Vector2(1 * scale, 1 * scale),
																			black256_color, 0,
																			text_origin, scale, SpriteEffects.None, 0);
					// Front
					sprite_batch.DrawString(sprite_font, text, position,
																			textColor, 0,
																			text_origin, scale, SpriteEffects.None, 0);

					// Score
					//
					position.X += 500;
					// A fixed en-US culture makes the group separator always a comma, so 12345
					// becomes "12,345".
					text = ScreenManager.hiScores[i].score.ToString("0,0",
						new System.Globalization.CultureInfo("en-US"));
					text_origin = Vector2.Zero;
					// Shadow
					for (int j = text.Length-1; j >= 0; j--)
					{
						string temp_text = text.Substring(j, 1);

						text_origin = new Vector2((int)sprite_font.MeasureString(temp_text).X / 2, 0);

						sprite_batch.DrawString(sprite_font, temp_text,
							position + new Vector2(1 * scale, 1 * scale),
							black256_color, 0,
							text_origin, scale,
							SpriteEffects.None, 0);
						// Front
						sprite_batch.DrawString(sprite_font, temp_text, position,
																				textColor, 0,
																				text_origin, scale, SpriteEffects.None, 0);

						// Characters are placed from the last one leftwards, each centred on its
						// own width, so the last character sits at x 930. The step is 1.25 times
						// the width of "5", cast to int first, so digits and commas share one
						// fixed pitch; a 20 px "5" gives 25 px steps.
						position.X -= (int)sprite_font.MeasureString("5").X * 1.25f;

					}


				}

				position.Y += font_height_size;
			}




			sprite_batch.End();

			// Called after End, so the sprite batch is closed before the base class draws.
			base.Draw(gameTime);
		}
	}
}
