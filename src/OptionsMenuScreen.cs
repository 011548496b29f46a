#region File Description
//-----------------------------------------------------------------------------
// OptionsMenuScreen.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AvatarRailPanic
{
	// The options screen is brought up over the top of the main menu
	// screen, and gives the user a chance to configure the game
	// in various hopefully useful ways.
	internal class OptionsMenuScreen : MenuScreen
	{
		#region Members
		/// <summary>
		/// Eight presses move a volume from 0 to 1.
		/// </summary>
		private const float stepVolume = 0.125f;

		#region ParamS

		/// <summary>
		/// Snapshot of the volumes taken when the screen opens, so Cancel can undo the changes that
		/// were applied live.
		/// </summary>
		struct OptionsParams
		{
			public float volMusic;
			public float volSoundFx;
		}

		#endregion

		// Resources
		private ContentManager content;
		private Texture2D texMessageBox;
		private Texture2D texBar;
		// save params
		OptionsParams backupOptionsParams;
		#endregion

		#region Initialization

		/// <summary>
		/// Constructor.
		/// </summary>
		public OptionsMenuScreen() : base(Strings.menuOptions)
		{
			IsPopup = true;
			menuTitleVisible = true;
			transitionEntry = false;
			boxEntries = false;
			// Create our menu entries.
			MenuEntry musicVolEntry = new MenuEntry(Strings.optionsVolumeMusic);
			MenuEntry soundVolEntry = new MenuEntry(Strings.optionsVolumeSoundFx);
			MenuEntry okMenuEntry = new MenuEntry(Strings.Done);
			// Hook up menu event handlers.
			okMenuEntry.Selected += OkMenuEntrySelected;
			// Add entries to the menu.
			MenuEntries.Add(musicVolEntry);
			MenuEntries.Add(soundVolEntry);
			MenuEntries.Add(okMenuEntry);
			positionTitle = new Vector2(0.5f, 242f);
			positionEntry = new Vector2(320, 320);
		}
		#endregion

		#region Load & Unload

		/// <summary>
		/// Load graphics content for the screen.
		/// </summary>
		public override void LoadContent()
		{
			// The content manager is created once and reused if the screen loads again.
			if (content == null)
				content = new ContentManager(ScreenManager.Game.Services, "Content");

			texMessageBox = content.Load<Texture2D>("Textures\\message_box_generic");
			texBar = content.Load<Texture2D>("Textures\\box");

			// The backup is taken at load, so Cancel goes back to the values in effect when the
			// menu opened.
			backupOptionsParams.volMusic = ScreenManager.userOptionsVolMusic;
			backupOptionsParams.volSoundFx = ScreenManager.userOptionsVolSoundFx;
		}

		public override void UnloadContent()
		{
			content.Unload();
		}

		public override void Release()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				if (texMessageBox != null)
				{
					texMessageBox.Dispose();
					texMessageBox = null;
				}
				if (texBar != null)
				{
					texBar.Dispose();
					texBar = null;
				}
			}
		}

		#endregion

		#region Handle Input

		/// <summary>
		/// Responds to user input, changing the selected entry and accepting
		/// or cancelling the menu.
		/// </summary>
		public override void HandleInput(InputState input, GameTime gameTime)
		{
			PlayerIndex playerIndex;

			// Move to the previous menu entry?
			if (input.IsNewButtonPress(Buttons.DPadLeft, ControllingPlayer, out playerIndex) ||
				input.IsNewButtonPress(Buttons.LeftThumbstickLeft, ControllingPlayer, out playerIndex))
			{
				// Entry 0 is music and entry 1 is sound effects; the Done entry ignores left and
				// right.
				switch (selectedEntry)
				{
					case 0:
						ScreenManager.userOptionsVolMusic -= stepVolume;
						// For example, pressing left at 0.0 gives -0.125, which is clamped back to
						// 0.
						ScreenManager.userOptionsVolMusic = MathHelper.Clamp(ScreenManager.userOptionsVolMusic, 0f, 1f);
						AudioCategory musicCategory = ScreenManager.AudioObjects.audioEngine.GetCategory("Music");
						musicCategory.SetVolume(ScreenManager.userOptionsVolMusic);
						break;
					case 1:
						ScreenManager.userOptionsVolSoundFx -= stepVolume;
						ScreenManager.userOptionsVolSoundFx = MathHelper.Clamp(ScreenManager.userOptionsVolSoundFx, 0f, 1f);
						// Sound effects use the "Default" category, and the coin cue previews the
						// new level.
						AudioCategory soundFxCategory = ScreenManager.AudioObjects.audioEngine.GetCategory("Default");
						soundFxCategory.SetVolume(ScreenManager.userOptionsVolSoundFx);
						ScreenManager.AudioObjects.soundBank.PlayCue("Get_Coin");
						break;
				}
			}
			// Move to the next menu entry?
			if (input.IsNewButtonPress(Buttons.DPadRight, ControllingPlayer, out playerIndex) ||
				input.IsNewButtonPress(Buttons.LeftThumbstickRight, ControllingPlayer, out playerIndex))
			{
				switch (selectedEntry)
				{
					case 0:
						ScreenManager.userOptionsVolMusic += stepVolume;
						ScreenManager.userOptionsVolMusic = MathHelper.Clamp(ScreenManager.userOptionsVolMusic, 0f, 1f);
						AudioCategory musicCategory = ScreenManager.AudioObjects.audioEngine.GetCategory("Music");
						musicCategory.SetVolume(ScreenManager.userOptionsVolMusic);
						break;
					case 1:
						ScreenManager.userOptionsVolSoundFx += stepVolume;
						ScreenManager.userOptionsVolSoundFx = MathHelper.Clamp(ScreenManager.userOptionsVolSoundFx, 0f, 1f);
						ScreenManager.AudioObjects.audioEngine.GetCategory("Default").SetVolume(ScreenManager.userOptionsVolSoundFx);
						ScreenManager.AudioObjects.soundBank.PlayCue("Get_Coin");
						break;
				}
			}

			base.HandleInput(input, gameTime);
		}

		/// <summary>
		/// Volumes changed while browsing are already live, so both the stored values and the audio
		/// categories must be reverted.
		/// </summary>
		protected override void OnCancel(PlayerIndex playerIndex)
		{
			// Restores the stored values, and the audio categories to them.
			ScreenManager.userOptionsVolMusic = backupOptionsParams.volMusic;
			ScreenManager.userOptionsVolSoundFx = backupOptionsParams.volSoundFx;
			ScreenManager.AudioObjects.audioEngine.GetCategory("Music").SetVolume(ScreenManager.userOptionsVolMusic);
			ScreenManager.AudioObjects.audioEngine.GetCategory("Default").SetVolume(ScreenManager.userOptionsVolSoundFx);
			ExitScreen();
		}

		/// <summary>
		/// Event handler for when the user selects ok.
		/// </summary>
		private void OkMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			// No restore is needed because the changes were applied as they were made.
			ExitScreen();
		}
		#endregion

		#region Draw

		/// <summary>
		/// Draws the options menu.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			// Darkens the screen behind the popup by up to two thirds as it transitions in.
			ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2.0f / 3.0f);

			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			Rectangle titleSafeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
			// The layout assumes a width of 1280, so a 1920-wide viewport gives 1.5; only the
			// message box is scaled, and the bars keep fixed pixel positions.
			float wscale = ScreenManager.GraphicsDevice.Viewport.Width / 1280.0f;

			Rectangle? sourceRectangle = null;

			Color color = Color.White * TransitionAlpha;
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			// Centres the texture on the title-safe area by using its middle as the origin.
			spriteBatch.Draw(texMessageBox, new Vector2(titleSafeArea.Center.X, titleSafeArea.Center.Y), sourceRectangle, color, 0f, new Vector2(texMessageBox.Width / 2, texMessageBox.Height / 2), wscale, SpriteEffects.None, 0f);

			DrawBar(750, 310, ScreenManager.userOptionsVolMusic);
			DrawBar(750, 360, ScreenManager.userOptionsVolSoundFx);
			spriteBatch.End();

			// Draw the menu entries to the screen
			base.Draw(gameTime);
		}

		private void DrawBar(float x, float y, float value)
		{
			float barMaxLenght = 200.0f, barH = 20.0f;
			int barValueW;
			Rectangle bar;
			Rectangle sourceBar;
			Color barColor = new Color(240, 60, 10) * TransitionAlpha;

			// For example, a volume of 0.625 fills 125 of the 200 pixels.
			barValueW = (int)(value * barMaxLenght);
			bar = new Rectangle((int)x, (int)y, barValueW, (int)barH);
			// Takes a strip of texItem starting at (30, 40) whose width matches the fill.
			sourceBar = new Rectangle(30, 40, barValueW, (int)barH);
			// A grey frame 2 pixels larger on each side is drawn behind the coloured fill.
			ScreenManager.SpriteBatch.Draw(texBar, new Rectangle((int)x - 2, (int)y - 2, (int)barMaxLenght + 4, (int)barH + 4), new Color(80, 80, 80) * TransitionAlpha);
			ScreenManager.SpriteBatch.Draw(ScreenManager.texItem, bar, sourceBar, barColor);
		}
		#endregion
	}
}
