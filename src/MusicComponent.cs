/*
 * Plays custom combat music from one persistent component that polls the game's music state every
 * frame. Reset seeds a session random, ReloadMusicSelection draws a track and derives the peak
 * volume, and Update starts playback when the game enters a combat-like state, schedules loops,
 * and fades out when the game leaves that state. Two non-looping AudioSources alternate, so each
 * new loop starts a little before the previous clip ends and the two overlap by the track's blend
 * length. The reroll setting decides when reselection happens.
 */
using System;
using UnityEngine;

namespace SimpleCustomCombatMusic
{
    internal class MusicComponent : MonoBehaviour
    {
        /// <summary>
        /// A singleton set by the first Awake; the rundown patch checks it so the container is
        /// created only once.
        /// </summary>
        public static MusicComponent Current;

        MusicSelection musicSelection;

        bool musicEnabled;

        float maxVolume = 0;

        AudioSource audioSourceA;
        AudioSource audioSourceB;
        AudioSource currentPlayingSource;

        bool isPaused;
        bool isPlaying;
        bool isFadingOut;

        /// <summary>
        /// The time, in realtimeSinceStartup seconds, at which the next loop clip is started.
        /// </summary>
        float nextLoopTime;
        int loopCount;

        System.Random sessionRandom;

        public MusicComponent(IntPtr ptr) : base(ptr) { }

        public void Reset(int seed)
        {
            // The same seed always yields the same sequence of track choices.
            sessionRandom = new System.Random(seed);

            // In the combat reroll modes Update must be allowed to run so it can load a track
            // right before playback. In BetweenDrops mode music is enabled only through
            // ReloadMusicSelection.
            if (Configuration.RerollConfig != eMusicRerollConfig.BetweenDrops)
            {
                musicEnabled = true;
            }
        }

        public void ReloadMusicSelection()
        {
            // Get a new music selection
            musicSelection = GTFO.API.Utilities.PersistentData<MusicData>.CurrentData.SelectData(sessionRandom);
            musicSelection?.LoadAudioClips();

            // A selection without a loop clip cannot play at all, because an intro alone is not
            // enough.
            if (musicSelection == null || musicSelection.LoopAudioClip == null)
            {
                Loader.Logger.LogError($"Couldn't get any music: no music selection? {musicSelection == null}");

                if (musicSelection != null && musicSelection.LoopAudioClip == null)
                {
                    Loader.Logger.LogError($"Music selection exists but loop not found with path: {musicSelection.Loop}");
                }

                // An unexpected error happened, disable music. It just won't work and none will have fun :(
                musicEnabled = false;
                return;
            }

            // Music selection found still, proceed as usual
            musicEnabled = true;
            // Example: a multiplier of 0.1 times a track Volume of 0.5 gives a peak volume of
            // 0.05.
            SetMaxVolume(Configuration.VolumeMultiplier * musicSelection.Volume);
        }

        public void SetMaxVolume(float volume)
        {
            // Unity's bool conversion is false until Awake has added the sources, so an early call
            // leaves maxVolume unchanged.
            if (audioSourceA && audioSourceB)
            {
                maxVolume = volume;
                // SetVolume keeps both sources muted while the window is unfocused.
                SetVolume(maxVolume);
            }
        }

        private void Awake()
        {
            // I don't think this is even needed because I'd think there's just one scene?
            if (Current != null)
            {
                GameObject.Destroy(this);
                return;
            }

            Current = this;

            audioSourceA = gameObject.AddComponent<AudioSource>();
            audioSourceA.playOnAwake = false;
            // Looping is done by hand in StartNextLoop so that the next pass can start early and
            // overlap.
            audioSourceA.loop = false;

            audioSourceB = gameObject.AddComponent<AudioSource>();
            audioSourceB.playOnAwake = false;
            audioSourceB.loop = false;

            currentPlayingSource = audioSourceA;
        }

        private void Update()
        {
            if (!musicEnabled)
            {
                return;
            }

            if (ShouldStartPlaying())
            {
                if (Configuration.RerollConfig == eMusicRerollConfig.BeforeCombat || Configuration.RerollConfig == eMusicRerollConfig.BeforeCombatAndAfterLoop)
                {
                    ReloadMusicSelection();

                    if (!musicEnabled)
                    {
                        return;
                    }
                }

                StartPlaying();
            }
            else if (ShouldStopPlaying())
            {
                // Clearing isPlaying stops further loops from being scheduled while the fade runs.
                isPlaying = false;
                isFadingOut = true;
            }

            if (isPlaying && Time.realtimeSinceStartup > nextLoopTime)
            {
                StartNextLoop();
            }

            if (isFadingOut)
            {
                ContinueFadeout();
            }
        }

        bool IsMusicManagerPlaying()
        {
            var musicState = MusicManager.CurrentState();
            return musicState == MUS_State.Combat || 
                musicState == MUS_State.BossCombat || 
                musicState == MUS_State.SilentExploration || 
                musicState == MUS_State.SilentExplorationRemaster ||
                musicState == MUS_State.EventCounter ||
                musicState == MUS_State.BlockingCombat;
        }

        bool ShouldStartPlaying()
        {
            return !isPlaying && IsMusicManagerPlaying();
        }

        bool ShouldStopPlaying()
        {
            return isPlaying && !IsMusicManagerPlaying();
        }

        void StartPlaying()
        {
            isFadingOut = false;
            isPlaying = true;
            loopCount = 0;
            // Restores full volume in case a fade-out had lowered it.
            SetVolume(maxVolume);

            // Not already playing
            if (!currentPlayingSource.isPlaying)
            {
                // Do we even have an intro for this selection?
                if (musicSelection.IntroAudioClip != null)
                {
                    // Start playing the intro
                    currentPlayingSource.clip = musicSelection.IntroAudioClip;
                    currentPlayingSource.Play();

                    // Thus, the loop can get started after initial intro is done with (but considering the blend)
                    nextLoopTime = Time.realtimeSinceStartup + currentPlayingSource.clip.length - musicSelection.IntroBlendLength;
                }
                else
                {
                    // We don't have an intro. Start playing the loop right away
                    StartNextLoop();
                }
            }
        }

        void StartNextLoop()
        {
            ++loopCount;

            // Switching first lets the previous clip finish on the other source. With a 20 s loop
            // and a 0.16 s blend, both sources play together for the last 0.16 s.
            SwitchAudioSource();

            // Reload if applicable
            if (Configuration.RerollConfig == eMusicRerollConfig.BeforeCombatAndAfterLoop && loopCount > 1)
            {
                // Don't reload on first loop as BeforeCombat already reloads
                ReloadMusicSelection();

                if (!musicEnabled)
                {
                    Stop();
                    return;
                }
            }

            currentPlayingSource.clip = musicSelection.LoopAudioClip;
            currentPlayingSource.Play();

            // Start the next loop after we've reached the end of the loop register the blend
            nextLoopTime = Time.realtimeSinceStartup + currentPlayingSource.clip.length - musicSelection.LoopBlendLength;
        }

        void SwitchAudioSource()
        {
            currentPlayingSource = currentPlayingSource == audioSourceA ? audioSourceB : audioSourceA;
        }

        void SetVolume(float volume)
        {
            if (isPaused)
            {
                audioSourceA.volume = audioSourceB.volume = 0;
                return;
            }

            audioSourceA.volume = audioSourceB.volume = volume;
        }

        void ContinueFadeout()
        {
            // The volume falls in a straight line: with a peak of 0.08 and FadeOutLength 3, it
            // drops about 0.027 per second and reaches zero after 3 s. While the window is
            // unfocused, SetVolume forces zero, so the fade ends at once.
            SetVolume(currentPlayingSource.volume - (maxVolume / Configuration.FadeOutLength) * Time.deltaTime);

            if (currentPlayingSource.volume < 0.001f)
            {
                Stop();
            }
        }

        /// <summary>
        /// Volume is not reset here; StartPlaying restores it before the next playback.
        /// </summary>
        void Stop()
        {
            audioSourceA.Stop();
            audioSourceB.Stop();
            isPlaying = false;
            isFadingOut = false;
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            isPaused = !hasFocus;

            if (!hasFocus)
            {
                SetVolume(0);
            }
            else
            {
                // Full volume is not restored while fading out, so the fade is not undone.
                if (!isFadingOut)
                {
                    SetVolume(maxVolume);
                }
            }
        }
    }
}
