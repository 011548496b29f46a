/*
 * Pops up a pause menu over gameplay that pauses the music cue while the screen is loaded, and
 * resumes it when the screen is unloaded or Resume is chosen. Resume fires the base cancel handler
 * and then restarts the cue itself. Quit stops the music, loads the background and main menu
 * through the loading screen, and then silences the default audio category. Draw records the last
 * frame time, which the fade-out loop uses as its volume step.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace AvatarRailPanic
{
    class PauseMenuScreen : MenuScreen
    {
        float time;

        public PauseMenuScreen() : base(Strings.Paused)
        {
            IsPopup = true;
            boxEntries = false;

            MenuEntry ContinueGameMenuEntry = new MenuEntry(Strings.ResumeGame);
            MenuEntry QuitGameMenuEntry = new MenuEntry(Strings.QuitGame);

            ContinueGameMenuEntry.Selected += OnCancel;
            ContinueGameMenuEntry.Selected += OnCancelEvent;
            // QuitGameMenuEntrySelected runs before AudioFadeOut because handlers run in
            // subscription order, so the music is stopped and the loading screen is queued before
            // the sound category is silenced.
            QuitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
            QuitGameMenuEntry.Selected += AudioFadeOut;
            MenuEntries.Add(ContinueGameMenuEntry);
            MenuEntries.Add(QuitGameMenuEntry);

            positionTitle = new Vector2(0.5f, 0.5f);
            positionEntry = new Vector2(0.5f, 0.5f);
            offsetEntry = new Vector2(0.0f, 200.0f);
            leadingFactor = 1.0f;
        }

        public override void LoadContent()
        {
            // The paused flag pairs this with UnloadContent and OnCancelEvent, so a cue is paused
            // once and resumed once; with no cue loaded nothing happens.
            if (ScreenManager.music.cue != null)
                if (ScreenManager.music.paused == false)
                {
                    ScreenManager.music.paused = true;
                    ScreenManager.music.cue.Pause();
                }
        }

        public override void UnloadContent()
        {
            if (ScreenManager.music.cue != null)
                if (ScreenManager.music.paused == true)
                {
                    ScreenManager.music.paused = false;
                    ScreenManager.music.cue.Resume();
                }
        }

        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.music.Stop();
            LoadingScreen.Load(ScreenManager, false, null, new GameScreen[2] { new BackgroundScreen(), new MainMenuScreen() });
        }

        /// <summary>
        /// Resumes right away when Resume is chosen and clears the flag, so the later UnloadContent
        /// check finds paused false and does not resume a second time.
        /// </summary>
        void OnCancelEvent(object sender, PlayerIndexEventArgs e)
        {
            if (ScreenManager.music.paused)
            {
                ScreenManager.music.cue.Resume();
                ScreenManager.music.paused = false;
            }
        }

        /// <summary>
        /// Steps the default category volume down from the user's sound effect volume within a
        /// single call, then stops the category at once and puts the volume back, so later sounds
        /// play at the user's level. Example: with time at 16.67 ms each step is about 0.000167, so
        /// a volume of 1.0 takes about 6,000 iterations; before the first Draw, time is 0 and the
        /// loop is skipped.
        /// </summary>
        void AudioFadeOut(object sender, PlayerIndexEventArgs e)
        {
            AudioCategory audiocat = ScreenManager.AudioObjects.audioEngine.GetCategory("Default");
            float initial_volume = ScreenManager.userOptionsVolSoundFx;
            float aux_volume = initial_volume;
            // A zero step would never reach silence.
            while (time > 0.0f && aux_volume > 0.0f)
            {
                audiocat.SetVolume(aux_volume);
                // The step is based on the last frame time from Draw.
                aux_volume -= time * 0.00001f;
            }
            audiocat.SetVolume(0.0f);
            audiocat.Stop(AudioStopOptions.Immediate);
            audiocat.SetVolume(initial_volume);
        }

        public override void Draw(GameTime gameTime)
        {
            // Kept for AudioFadeOut, which has no GameTime of its own.
            time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack((TransitionAlpha * 2.0f) / 3.0f);

            base.Draw(gameTime);
        }
    }
}
