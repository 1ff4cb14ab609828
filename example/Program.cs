/*
 * Drives the plug-in from the command line the way the game would: it loads the plug-in, places
 * the rundown and sets the session seed from the first argument, in that order. Each later step
 * either sends a focus change to every MonoBehaviour or sets the music state and runs that many
 * seconds of frames at 30 a second. After every step it prints the clock, the music state and each
 * AudioSource's clip, play status and volume.
 */
using CellMenu;
using LevelGeneration;
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace SimpleCustomCombatMusic
{
    /// <summary>
    /// Plays the host's part: BepInEx loads the plug-in, then the game places the rundown, sets the
    /// session seed and runs frames at 30 a second while its music state changes.
    /// </summary>
    internal static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: dotnet run --project example -- SEED STEP... (STEP: STATE:SECONDS, unfocus or focus)");
                return 1;
            }

            new Loader().Load();
            new CM_PageRundown_New().PlaceRundown();
            Builder.SetSessionIDSeed(int.Parse(args[0]));

            foreach (string step in args.Skip(1))
            {
                if (step == "unfocus" || step == "focus")
                {
                    Engine.SetFocus(step == "focus");
                }
                else
                {
                    string[] parts = step.Split(':');
                    MusicManager.State = Enum.Parse<MUS_State>(parts[0]);
                    // For "Combat:2.5" this gives 75 frames; the invariant culture makes a dot the
                    // decimal separator on any machine.
                    int frames = (int)Math.Round(float.Parse(parts[1], CultureInfo.InvariantCulture) * 30);
                    for (int frame = 0; frame < frames; ++frame)
                    {
                        Engine.RunFrame(1f / 30);
                    }
                }

                var sources = Engine.Components<AudioSource>().Select(source =>
                    $"AudioSource {source.GetInstanceID()}: {(source.clip ? source.clip.name : "-")}, {(source.isPlaying ? "playing" : "stopped")}, volume {source.volume:F3}");
                Console.WriteLine($"{Time.realtimeSinceStartup:F2}s after {step}: {MusicManager.CurrentState()}; {string.Join("; ", sources)}");
            }

            return 0;
        }
    }
}
