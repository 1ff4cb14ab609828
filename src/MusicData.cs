/*
 * Holds the list of selectable tracks as persistent data managed by GTFO.API's PersistentData
 * base, and the constructor fills in four built-in entries. SelectData filters the list by the
 * Enabled flag and the streamer-friendly setting, then draws one entry with the caller's random.
 * LoadAudioClips then turns the chosen entry's asset paths into AudioClips from AssetAPI. The clip
 * properties are excluded from JSON, so only paths and settings are stored.
 */
using GTFO.API.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SimpleCustomCombatMusic
{
    public class MusicData : PersistentData<MusicData>
    {
        public List<MusicSelection> MusicSelections { get; set; }

        public MusicData()
        {
            MusicSelections = new List<MusicSelection>()
            {
                new MusicSelection()
                {
                    // Volume is multiplied by the global VolumeMultiplier. The blend lengths are
                    // the seconds by which the next clip starts before the current one ends.
                    Enabled = true,
                    StreamerFriendly = false,
                    Volume = 0.8f,
                    Intro = @"Assets/Music/dmc4 lets just see - intro.ogg",
                    Loop = @"Assets/Music/dmc4 lets just see - loop.ogg",
                    IntroBlendLength = 0.01f,
                    LoopBlendLength = 0.16f
                },
                new MusicSelection()
                {
                    Enabled = true,
                    StreamerFriendly = false,
                    Volume = 0.5f,
                    Intro = @"Assets/Music/rob zombie dragula hrh remix - intro.wav",
                    Loop = @"Assets/Music/rob zombie dragula hrh remix - loop.wav",
                    IntroBlendLength = 0.01f,
                    LoopBlendLength = 0.18f
                },
                new MusicSelection()
                {
                    Enabled = true,
                    StreamerFriendly = false,
                    Volume = 0.6f,
                    Intro = @"Assets/Music/manuel gas gas gas - intro.ogg",
                    Loop = @"Assets/Music/manuel gas gas gas - loop.ogg",
                    IntroBlendLength = 0.01f,
                    LoopBlendLength = 0.43f
                },
                new MusicSelection()
                {
                    Enabled = true,
                    StreamerFriendly = false,
                    Volume = 0.6f,
                    Loop = @"Assets/Music/re2 hunk theme.ogg",
                    IntroBlendLength = 0.0f,
                    LoopBlendLength = 0.63f
                },
            };
        }

        public MusicSelection SelectData(System.Random random)
        {
            // Both filters produce new lists, so MusicSelections itself is never modified.
            var enabledSelections = MusicSelections.Where(x => x.Enabled).ToList();
            
            if (Configuration.StreamerFriendlyMusicOnly)
            {
                enabledSelections = enabledSelections.Where(x => x.StreamerFriendly).ToList();
            }

            if (enabledSelections.Count == 0)
            {
                // ReloadMusicSelection treats null as a failure and disables music.
                return null;
            }

            // The upper bound is exclusive: with three candidates Next returns 0, 1 or 2, each
            // equally likely.
            return enabledSelections[random.Next(0, enabledSelections.Count)];
        }
    }

    public class MusicSelection
    {
        [System.Text.Json.Serialization.JsonIgnore]
        public AudioClip IntroAudioClip { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public AudioClip LoopAudioClip { get; set; }

        public string Intro { get; set; }

        public string Loop { get; set; }

        public float Volume { get; set; }

        /// <summary>
        /// The seconds cut from the intro's length when the first loop is scheduled.
        /// </summary>
        public float IntroBlendLength { get; set; }

        public float LoopBlendLength { get; set; }

        public bool Enabled { get; set; }

        public bool StreamerFriendly { get; set; }

        public void LoadAudioClips()
        {
            // A null or empty path leaves the existing clip value untouched, so an entry without
            // an Intro keeps a null IntroAudioClip and playback starts straight at the loop.
            if (!string.IsNullOrEmpty(Intro))
            {
                IntroAudioClip = GTFO.API.AssetAPI.GetLoadedAsset<AudioClip>(Intro);
            }

            if (!string.IsNullOrEmpty(Loop))
            {
                LoopAudioClip = GTFO.API.AssetAPI.GetLoadedAsset<AudioClip>(Loop);
            }
        }
    }
}
