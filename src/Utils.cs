/*
 * Static helpers for the game's loop. A queue lets a loading thread hand component additions to
 * the game thread, which drains it through RunGameThreadWork. Random-point and safe-area helpers
 * give positions and screen bounds. One shared vibration state is filled by GamePadSetVibration,
 * sent and decayed each frame by GamePadSetVibrationUpdate, and cleared by GamePadResetVibration
 * once both motors round to zero.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

internal static class Utils
{
    static Random random = new Random();
    /// <summary>
    /// Shared between threads: the loading thread enqueues while the game thread dequeues, which
    /// the concurrent queue allows without a lock.
    /// </summary>
    static readonly ConcurrentQueue<Action> gameThreadWork = new ConcurrentQueue<Action>();

    /// <summary>
    /// Adds a component from the loading thread: the game's thread adds it in its next update,
    /// as the game's component lists may only change there, and this waits until it has.
    /// </summary>
    public static void AddComponent(Game game, IGameComponent component)
    {
        using (ManualResetEventSlim added = new ManualResetEventSlim())
        {
            gameThreadWork.Enqueue(() => { game.Components.Add(component); added.Set(); });
            // Blocks until the game thread has run the action. Called from the game thread itself,
            // this would never return, since RunGameThreadWork could not run.
            added.Wait();
        }
    }

    /// <summary>
    /// Runs on the game's thread what AddComponent has handed to it.
    /// </summary>
    public static void RunGameThreadWork()
    {
        Action work;
        // Runs every queued action in order, including any enqueued while the loop is draining.
        while (gameThreadWork.TryDequeue(out work))
            work();
    }
    /// <summary>
    /// A single state for all players; the player index is passed only when the pad is written.
    /// </summary>
    public static GamePadVibration gamePadVibration;

    /// <summary>
    /// True only when the key and either Alt key are held in the same state, for example Alt+Enter.
    /// </summary>
    public static bool AltComboPressed(KeyboardState state, Keys key)
    {
        if (state.IsKeyDown(key) && 
            (state.IsKeyDown(Keys.LeftAlt) || state.IsKeyDown(Keys.RightAlt)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Random.Next excludes its upper bound, so min 0 and max 10 add 0 to 9 to each axis of the
    /// origin.
    /// </summary>
    public static Vector3 RandomPoint(Vector3 point_origin, int min_value, int max_value)
    {
        Vector3 point_add = new Vector3(
            random.Next(min_value, max_value),
            random.Next(min_value, max_value),
            random.Next(min_value, max_value));

        return point_origin + point_add;
    }

    /// <summary>
    /// The angle lies in [0, 2π), and the point sits on a circle in the XY plane, lifted by height,
    /// with Z taken from position. With radius 10, height 5 and angle π/2, it gives position + (0,
    /// 15, 0).
    /// </summary>
    public static Vector3 RandomPointOnCircle(Vector3 position, float radius, float height)
    {
        double range = random.NextDouble() * Math.PI * 2;
        float X = (float)Math.Cos(range);
        float Y = (float)Math.Sin(range);


        return new Vector3(X * radius, Y * radius + height, 0) + position;
    }


    /// <summary>
    /// percent is on a 0–100 scale. At 1280x720 and 90: border 0.05, giving X 64, Y 36, width 1152,
    /// height 648, centred on the viewport size.
    /// </summary>
    public static Rectangle GetSafeArea(GraphicsDevice graphicsDevice, float percent)
    {
        var safeArea = new Rectangle(graphicsDevice.Viewport.X, 
            graphicsDevice.Viewport.Y, 
            graphicsDevice.Viewport.Width, 
            graphicsDevice.Viewport.Height);

        percent = percent / 100;

        float border = (1 - percent) / 2f;
        safeArea.X = (int)(border * safeArea.Width);
        safeArea.Y = (int)(border * safeArea.Height);
        safeArea.Width = (int)(percent * safeArea.Width);
        safeArea.Height = (int)(percent * safeArea.Height);

        return safeArea;
    }

    public static void GamePadResetVibration(PlayerIndex player_index)
    {
        gamePadVibration.active = false;
        gamePadVibration.motorLeft.power = 0;
        gamePadVibration.motorLeft.smoothnessDecay = 0;
        gamePadVibration.motorLeft.timerDuration = TimeSpan.Zero;

        gamePadVibration.motorRight.power = 0;
        gamePadVibration.motorRight.smoothnessDecay = 0;
        gamePadVibration.motorRight.timerDuration = TimeSpan.Zero;

        GamePad.SetVibration(player_index, 0, 0);
    }

    /// <summary>
    /// Only stores the values; nothing reaches the pad until the update runs. A smoothness above 0
    /// picks decay, and 0 picks a timed cutoff.
    /// </summary>
    public static void GamePadSetVibration(float motor_left_amount, float motor_left_smoothness, TimeSpan motor_left_duration,
       float motor_right_amount, float motor_right_smoothness, TimeSpan motor_right_duration)
    {
        gamePadVibration.active = true;
        gamePadVibration.motorLeft.power = motor_left_amount;
        gamePadVibration.motorLeft.smoothnessDecay = motor_left_smoothness;
        gamePadVibration.motorLeft.timerDuration = motor_left_duration;

        gamePadVibration.motorRight.power = motor_right_amount;
        gamePadVibration.motorRight.smoothnessDecay = motor_right_smoothness;
        gamePadVibration.motorRight.timerDuration = motor_right_duration;

    }

    public static void GamePadSetVibrationUpdate(PlayerIndex player_index, GameTime gameTime)
    {

        if (gamePadVibration.active)
        {
            float elapse = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // The current powers are sent before they are decayed, so a newly set power is felt
            // for at least one frame.
            GamePad.SetVibration(player_index, gamePadVibration.motorLeft.power, gamePadVibration.motorRight.power);


            // Lerp toward zero never quite reaches it, so a power below 0.05 rounds to zero and
            // ends the vibration.
            if ((Math.Round(gamePadVibration.motorLeft.power, 1) == 0) &&
                (Math.Round(gamePadVibration.motorRight.power, 1) == 0))
            {
                GamePadResetVibration(player_index);
                return;
            }


            if (gamePadVibration.motorLeft.smoothnessDecay > 0)
            {
                // The fraction is elapse / smoothness: a 16 ms frame with smoothness 160 removes
                // 10% of the power each frame.
                gamePadVibration.motorLeft.power
                    = MathHelper.Lerp(gamePadVibration.motorLeft.power, 0,
                    elapse / gamePadVibration.motorLeft.smoothnessDecay);
            }
            else
            {
                // Without decay, the power stays at full until the duration runs out, then drops
                // to 0.
                gamePadVibration.motorLeft.timerDuration = gamePadVibration.motorLeft.timerDuration - gameTime.ElapsedGameTime;

                if (gamePadVibration.motorLeft.timerDuration <= TimeSpan.Zero)
                    gamePadVibration.motorLeft.power = 0;
            }

            if (gamePadVibration.motorRight.smoothnessDecay > 0)
            {
                gamePadVibration.motorRight.power
                    = MathHelper.Lerp(gamePadVibration.motorRight.power, 0,
                    elapse / gamePadVibration.motorRight.smoothnessDecay);
            }
            else
            {
                gamePadVibration.motorRight.timerDuration = gamePadVibration.motorRight.timerDuration - gameTime.ElapsedGameTime;

                if (gamePadVibration.motorRight.timerDuration <= TimeSpan.Zero)
                    gamePadVibration.motorRight.power = 0;
            }

        }
    }
    public struct GamePadMotor
    {
        public float power;
        public float smoothnessDecay;
        public TimeSpan timerDuration;
    }

    public struct GamePadVibration
    {
        public GamePadMotor motorLeft;
        public GamePadMotor motorRight;
        public bool active;
    }

    public enum eDrawMethod
    {
        NormalMap,
        Additive,
        BasicEffect
    }
}
