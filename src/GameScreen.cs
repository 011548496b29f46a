/*
 * Base class for screens run by ScreenManager that fade on and off. Update moves
 * TransitionPosition between 1 (fully off) and 0 (fully on), sets ScreenState by whether the
 * screen is exiting, covered or uncovered, and removes the screen once an exit transition
 * finishes. It also pumps the shared audio engine and music. ExitScreen starts that exit, or
 * removes the screen at once when it has no off-transition time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarRailPanic
{
    public abstract class GameScreen
    {
        bool isPopup = false;
        TimeSpan transitionOnTime = TimeSpan.Zero;
        TimeSpan transitionOffTime = TimeSpan.Zero;
        /// <summary>
        /// Starts at 1, fully off, so a new screen fades in from nothing during TransitionOn.
        /// </summary>
        float transitionPosition = 1;
        ScreenState screenState = ScreenState.TransitionOn;
        bool isExiting = false;
        bool otherScreenHasFocus;
        ScreenManager screenManager;

        PlayerIndex? controllingPlayer;

        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }

        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }
        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }
        /// <summary>
        /// 1 when fully on and 0 when fully off; derived screens scale their colours by it.
        /// </summary>
        public float TransitionAlpha
        {
            get { return 1f - TransitionPosition; }
        }
        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }
        /// <summary>
        /// TransitionOn counts as active so a screen can take input while it fades in; while
        /// another screen has focus, this screen is never active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn ||
                        screenState == ScreenState.Active);
            }
        }
        public ScreenManager ScreenManager
        {
            get { return screenManager; }
            internal set { screenManager = value; }
        }
        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            internal set { controllingPlayer = value; }
        }

        public virtual void LoadContent() { }
        public virtual void UnloadContent() { }
        public virtual void Release() { }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                      bool coveredByOtherScreen)
        {
            // Milliseconds since the last frame, passed to the music update below.
            float tt = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                screenState = ScreenState.TransitionOff;

                // The screen is removed only when the off-transition has reached 1, so it fades
                // out fully first.
                if (!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                // A covered screen fades out and then stays Hidden, keeping its place so it can
                // fade back in when uncovered.
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    screenState = ScreenState.TransitionOff;
                }
                else
                {
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                {
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    screenState = ScreenState.Active;
                }
            }

            // Audio is updated only when an audio engine exists, so screens run silently without
            // one.
            if (screenManager.AudioObjects.audioEngine != null)
            {
                screenManager.AudioObjects.audioEngine.Update();

                screenManager.music.Update(tt);
            }
        }
        /// <summary>
        /// Moves the transition one frame in the given direction (-1 toward on, +1 toward off) and
        /// returns false once the end is reached. With a 0.5 s time and a 16 ms frame each step is
        /// 0.032, so the move takes about 32 frames; a zero time steps by 1 and finishes in a
        /// single call.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;

            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta =
                    (float)(gameTime.ElapsedGameTime.TotalMilliseconds /
                            time.TotalMilliseconds);

            transitionPosition += transitionDelta * direction;

            if (((direction < 0) && (transitionPosition <= 0)) ||
                ((direction > 0) && (transitionPosition >= 1)))
            {
                // Clamped so an overshoot such as 1.02 is stored as 1 and TransitionAlpha never
                // drops below 0.
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }

            return true;
        }
        public virtual void HandleInput(InputState input, GameTime gameTime) { }
        public virtual void Draw(GameTime gameTime) { }
        /// <summary>
        /// Setting isExiting hands removal to Update, which must keep being called for the screen
        /// to leave.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                isExiting = true;
            }
        }
    }
}
