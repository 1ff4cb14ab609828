/*
 * Gives each test its own launch of the plug-in: a fresh temporary folder made the current
 * directory, reset static state, and console output captured into a log the test can search. Tests
 * then write a track list and silent WAV clips, start a session and advance frames. Disposal
 * undoes the patches, objects, console and folder so the next launch starts clean. Tests run one
 * at a time because they all share the current directory, the console and static state.
 */
using CellMenu;
using GTFO.API.Utilities;
using HarmonyLib;
using LevelGeneration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleCustomCombatMusic.Tests
{
    /// <summary>
    /// One launch of the game in a fresh folder: the config file, if given, is written and the
    /// plug-in loaded; the test writes its track list and clips, then drives the game.
    /// </summary>
    internal sealed class Game : IDisposable
    {
        public const string ConfigPath = "BepInEx/config/SimpleCustomCombatMusic.cfg";
        public const string TrackListPath = "BepInEx/PersistentData/MusicData.json";

        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;
        readonly string folder = Directory.CreateTempSubdirectory("game").FullName;

        public Game(string config = null)
        {
            // The config and track list paths are relative, and the stubs find the BepInEx folder
            // from the current directory, so all files land in this launch's folder.
            Directory.SetCurrentDirectory(folder);
            if (config != null)
            {
                Directory.CreateDirectory("BepInEx/config");
                File.WriteAllText(ConfigPath, "[General Settings]\n" + config);
            }

            // CurrentData is cached statically; without clearing it, an earlier launch's track
            // list would be used instead of this folder's file.
            PersistentData<MusicData>.CurrentData = null;
            MusicManager.State = MUS_State.Exploration;
            // Output is captured before Load, so the plug-in's log lines and the AudioSource lines
            // that Plays parses both reach Log.
            Console.SetOut(log);
            new Loader().Load();
        }

        public string Log => log.ToString();

        public List<AudioSource> Sources => Engine.Components<AudioSource>();

        // What the AudioSources were told to play, as they logged it.
        public List<(float Time, string Source, string Clip)> Plays => Regex.Matches(Log, @"^(\S+)s AudioSource (\d+) plays (.+) at volume", RegexOptions.Multiline)
            .Select(m => (float.Parse(m.Groups[1].Value), m.Groups[2].Value, m.Groups[3].Value)).ToList();

        // A track with silent clips "NAME intro" (none where intro is 0) and "NAME loop".
        public MusicSelection Track(string name, float volume = 0.5f, float intro = 1, float loop = 2, bool enabled = true, bool streamerFriendly = false)
        {
            var track = new MusicSelection { Loop = $"{name} loop.wav", Volume = volume, IntroBlendLength = 0.2f, LoopBlendLength = 0.5f, Enabled = enabled, StreamerFriendly = streamerFriendly };
            WriteClip(track.Loop, loop);
            if (intro > 0)
            {
                track.Intro = $"{name} intro.wav";
                WriteClip(track.Intro, intro);
            }
            return track;
        }

        public void WriteTracks(string path, params MusicSelection[] tracks)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(new MusicData { MusicSelections = tracks.ToList() }));
        }

        public void Start(int seed)
        {
            new CM_PageRundown_New().PlaceRundown();
            Builder.SetSessionIDSeed(seed);
        }

        public void Run(MUS_State state, float seconds)
        {
            MusicManager.State = state;
            // Seconds become whole frames at 30 a second, rounded: 0.1 s runs 3 frames, 1.9 s runs
            // 57.
            for (int frame = (int)Math.Round(seconds * 30); frame > 0; --frame)
            {
                Engine.RunFrame(1f / 30);
            }
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // Removes this launch's patches so that the next Game's Load does not patch the same
            // methods twice.
            new Harmony("tests").UnpatchAll(Loader.MODNAME);
            // Destroying every object keeps the next launch's Sources down to its own
            // AudioSources.
            Engine.Components<Component>().ForEach(component => UnityEngine.Object.Destroy(component.gameObject));
            // The folder is left before deleting it because it is still the current directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(folder, true);
        }

        static void WriteClip(string path, float seconds)
        {
            // Silent 16-bit mono WAV at 1000 Hz.
            int size = (int)(seconds * 2000);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts what follows it: "WAVE" (4), the fmt header (8) and body
                // (16), the data header (8), 36 in all, plus the samples.
                writer.Write(36 + size);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // Format size, then PCM and one channel, the rates, and 2-byte blocks of 16 bits.
                foreach (int field in new[] { 16, 1 | 1 << 16, 1000, 2000, 2 | 16 << 16 })
                {
                    // Each field is a 4-byte int, so 1 | 1 << 16 stores format 1 then 1 channel,
                    // and 2 | 16 << 16 stores block size 2 then 16 bits; at a byte rate of 2000, a
                    // 1 s clip has 2000 data bytes and reads back as 1 s.
                    writer.Write(field);
                }
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(size);
                writer.Write(new byte[size]);
            }
        }
    }
}
