using Microsoft.Xna.Framework.Audio;

namespace AvatarRailPanic
{
    /// <summary>
    /// Plays one music cue at a time from the sound bank, at the level of the "Music" category,
    /// and fades it out.
    /// </summary>
    public class Music
    {
        AudioObjects audio;
        AudioCategory category;

        public Cue cue;
        public bool paused;

        float volume;
        float fadeStep;
        bool fading;

        public Music(AudioObjects audio)
        {
            this.audio = audio;
            category = audio.audioEngine.GetCategory("Music");
        }

        /// <summary>
        /// Replaces what plays with the cue of that name.
        /// </summary>
        public void Play(string cueName, float volume)
        {
            Stop();

            this.volume = volume;
            category.SetVolume(volume);

            cue = audio.soundBank.GetCue(cueName);
            cue.Play();
        }

        public void Stop()
        {
            fading = false;
            paused = false;

            if (cue != null)
            {
                cue.Stop(AudioStopOptions.Immediate);
                cue.Dispose();
                cue = null;
            }
        }

        /// <summary>
        /// Lowers the volume by step every millisecond in Update, and stops at zero.
        /// </summary>
        public void StartFadeOut(float step, float volume)
        {
            this.volume = volume;
            fadeStep = step;
            fading = cue != null;
        }

        public void Update(float elapsedMilliseconds)
        {
            if (!fading)
                return;

            volume -= fadeStep * elapsedMilliseconds;

            if (volume <= 0)
            {
                Stop();
                category.SetVolume(0);
            }
            else
            {
                category.SetVolume(volume);
            }
        }

        /// <summary>
        /// Fades by time * factor per step and stops before it returns.
        /// </summary>
        public void FadeOutAndStop(float time, float factor, float volume)
        {
            float step = time * factor;

            // A zero step would never reach silence.
            while (step > 0 && volume > 0)
            {
                category.SetVolume(volume);
                volume -= step;
            }

            category.SetVolume(0);
            Stop();
        }
    }
}
