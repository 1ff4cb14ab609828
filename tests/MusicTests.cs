/*
 * Checks the plug-in end to end through Game: config defaults and edited values, where the track
 * list comes from, how the session seed picks a track and its volume, the intro-then-loop schedule
 * over two AudioSources, rerolls, the fade on leaving combat, muting on losing focus, and
 * selection filters and errors. Each test launches one or more Games, writes tracks, starts a
 * session, runs music states for set times, then checks the log, the plays parsed from it and the
 * sources' volumes.
 */
using CellMenu;
using GTFO.API.Utilities;
using LevelGeneration;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace SimpleCustomCombatMusic.Tests
{
    public class MusicTests
    {
        [Fact]
        public void LoadWritesTheDefaultsAndReadsEditedValues()
        {
            using (new Game())
            {
                string config = File.ReadAllText(Game.ConfigPath);
                // Each default is written in the invariant culture; the newline after it makes
                // sure the value ends there.
                Assert.Contains("VolumeMultiplier = 0.1\n", config);
                Assert.Contains("FadeOutLength = 3\n", config);
                Assert.Contains("PersistentPathOverride = \n", config);
                Assert.Contains("StreamerFriendlyMusicOnly = False\n", config);
                Assert.Contains("RerollConfig = BetweenDrops\n", config);
            }

            // Game puts these lines under [General Settings]; lower-case "true" still reads as a
            // bool.
            using (new Game("VolumeMultiplier = 0.5\nFadeOutLength = 2\nPersistentPathOverride = my.json\nStreamerFriendlyMusicOnly = true\nRerollConfig = BeforeCombat\n"))
            {
                Assert.Equal(0.5f, Configuration.VolumeMultiplier);
                Assert.Equal(2f, Configuration.FadeOutLength);
                Assert.Equal("my.json", Configuration.PersistentPathOverride);
                Assert.True(Configuration.StreamerFriendlyMusicOnly);
                Assert.Equal(eMusicRerollConfig.BeforeCombat, Configuration.RerollConfig);
            }
        }

        [Fact]
        public void RundownCreatesOneComponentAndReadsTheOverrideWhereItExists()
        {
            using (var game = new Game("PersistentPathOverride = override.json"))
            {
                game.WriteTracks("override.json", game.Track("override"));
                new CM_PageRundown_New().PlaceRundown();
                // Placing the rundown a second time must not add a second component or log a
                // second line.
                new CM_PageRundown_New().PlaceRundown();
                Assert.Single(Engine.Components<MonoBehaviour>());
                // Splitting gives one more piece than there are occurrences, so a single piece
                // after the first means the line was logged once.
                Assert.Single(game.Log.Split("Music component added").Skip(1));
                Assert.Equal("override loop.wav", PersistentData<MusicData>.CurrentData.MusicSelections.Single().Loop);
            }

            // The override is missing, so after the logged error the plug-in reads the default
            // track list.
            using (var game = new Game("PersistentPathOverride = missing.json"))
            {
                game.WriteTracks(Game.TrackListPath, game.Track("current"));
                new CM_PageRundown_New().PlaceRundown();
                Assert.Contains("[Error  :SimpleCustomCombatMusic] Override file not found", game.Log);
                Assert.Equal("current loop.wav", PersistentData<MusicData>.CurrentData.MusicSelections.Single().Loop);
            }
        }

        [Fact]
        public void TrackListIsWrittenWithTheDefaultsAndAnEditedOneIsRead()
        {
            using (var game = new Game())
            {
                // With no track list on disk, loading writes the defaults of a new MusicData and
                // returns them.
                game.Start(1);
                var written = JsonSerializer.Deserialize<MusicData>(File.ReadAllText(Game.TrackListPath));
                Assert.Equal(new MusicData().MusicSelections.Select(track => track.Loop), written.MusicSelections.Select(track => track.Loop));

                // The next launch reads the edited file.
                game.WriteTracks(Game.TrackListPath, game.Track("edited", volume: 0.3f));
                PersistentData<MusicData>.CurrentData = null;
                Builder.SetSessionIDSeed(1);
                // Setting the seed alone picks again: the default VolumeMultiplier 0.1 times the
                // edited track's 0.3 gives 0.03.
                Assert.Equal(0.03f, game.Sources[0].volume, 0.0001f);
            }
        }

        [Fact]
        public void SessionSeedPicksTheSameTrackAtVolumeMultiplierTimesItsVolume()
        {
            using (var game = new Game("VolumeMultiplier = 0.5"))
            {
                // At a multiplier of 0.5 the tracks play at 0.15, 0.25, 0.35 and 0.45, so the
                // volume shows which one was picked.
                game.WriteTracks(Game.TrackListPath, game.Track("a", 0.3f), game.Track("b", 0.5f), game.Track("c", 0.7f), game.Track("d", 0.9f));
                game.Start(7);
                float picked = game.Sources[0].volume;
                Builder.SetSessionIDSeed(3);
                // Returning to seed 7 after seed 3 must give the same track, so the pick depends
                // on the seed alone.
                Builder.SetSessionIDSeed(7);
                Assert.Equal(picked, game.Sources[0].volume);
                Assert.Contains(new[] { 0.15f, 0.25f, 0.35f, 0.45f }, volume => System.Math.Abs(volume - picked) < 0.0001f);
            }
        }

        [Fact]
        public void CombatPlaysTheIntroThenEachLoopOnTheOtherSourceBeforeTheLastEnds()
        {
            using (var game = new Game())
            {
                game.WriteTracks(Game.TrackListPath, game.Track("a", intro: 1, loop: 2));
                game.Start(1);
                game.Run(MUS_State.Exploration, 1);
                // With a 1 s intro and a 2 s loop, plays come near 0, 0.8, 2.3 and 3.8 s into
                // combat, four within 4 s.
                game.Run(MUS_State.Combat, 4);
                var plays = game.Plays;
                Assert.Equal(new[] { "a intro", "a loop", "a loop", "a loop" }, plays.Select(play => play.Clip));
                // IntroBlendLength is 0.2 and LoopBlendLength 0.5; a loop starts on the first frame after.
                Assert.InRange(plays[1].Time - plays[0].Time, 0.79f, 0.85f);
                // The 2 s loop minus the 0.5 s blend; the upper bound allows for the 1/30 s frame
                // step.
                Assert.InRange(plays[2].Time - plays[1].Time, 1.49f, 1.55f);
                Assert.NotEqual(plays[0].Source, plays[1].Source);
                Assert.NotEqual(plays[1].Source, plays[2].Source);
            }

            using (var game = new Game())
            {
                game.WriteTracks(Game.TrackListPath, game.Track("b", intro: 0));
                game.Start(1);
                // Without an intro the 2 s loop starts at once and plays only once in 1 s.
                game.Run(MUS_State.Combat, 1);
                Assert.Equal("b loop", game.Plays.Single().Clip);
            }
        }

        [Fact]
        public void RerollPicksAtEachCombatStartOrAlsoAfterEachLoop()
        {
            using (var game = new Game("RerollConfig = BeforeCombat"))
            {
                // The test expects one track through each combat under BeforeCombat, and more than
                // one distinct track across the five combats.
                var tracks = Combats(game, 5);
                Assert.All(tracks, combat => Assert.Single(combat));
                Assert.True(tracks.Select(combat => combat.Single()).Distinct().Count() > 1);
            }

            using (var game = new Game("RerollConfig = BeforeCombatAndAfterLoop"))
            {
                // Rerolling after each loop must bring more than one track into a single 5 s
                // combat of 1 s loops.
                Assert.True(Combats(game, 1).Single().Count > 1);
            }
        }

        [Fact]
        public void LeavingCombatFadesOutLinearlyAndCombatComingBackRestoresTheVolume()
        {
            using (var game = new Game("FadeOutLength = 2\nVolumeMultiplier = 0.5"))
            {
                game.WriteTracks(Game.TrackListPath, game.Track("a", volume: 0.8f, loop: 10));
                game.Start(1);
                // Full volume is 0.5 × 0.8 = 0.4, and the 10 s loop keeps playing through the
                // whole test.
                game.Run(MUS_State.Combat, 2);
                game.Run(MUS_State.Exploration, 1);
                // Halfway through the 2 s linear fade, every source is at 0.4 / 2 = 0.2.
                Assert.All(game.Sources, source => Assert.Equal(0.2f, source.volume, 0.001f));

                game.Run(MUS_State.Combat, 0.1f);
                Assert.All(game.Sources, source => Assert.Equal(0.4f, source.volume, 0.001f));

                // At 1.9 s the fade isn't done and a source still plays; 0.2 s more passes 2 s and
                // none does.
                game.Run(MUS_State.Exploration, 1.9f);
                Assert.Contains(game.Sources, source => source.isPlaying);
                game.Run(MUS_State.Exploration, 0.2f);
                Assert.DoesNotContain(game.Sources, source => source.isPlaying);
            }
        }

        [Fact]
        public void UnfocusMutesBothSourcesWhileTheMusicGoesOnAndFocusRestoresThem()
        {
            using (var game = new Game("RerollConfig = BeforeCombatAndAfterLoop"))
            {
                game.WriteTracks(Game.TrackListPath, game.Track("a"), game.Track("b"));
                game.Start(1);
                game.Run(MUS_State.Combat, 0.5f);
                Engine.SetFocus(false);
                // Long enough for loops that pick a track again.
                game.Run(MUS_State.Combat, 5);
                // About 5.5 s of combat with 1 s intros and 2 s loops gives at least four plays,
                // so clips kept changing while muted.
                Assert.True(game.Plays.Count >= 4);
                Assert.All(game.Sources, source => Assert.Equal(0f, source.volume));

                Engine.SetFocus(true);
                // Focus restores 0.1 × 0.5, the default multiplier times the default track volume.
                Assert.All(game.Sources, source => Assert.Equal(0.05f, source.volume, 0.0001f));
            }
        }

        [Fact]
        public void SelectionSkipsDisabledTracksAndKeepsOnlyStreamerFriendlyOnesWhenAsked()
        {
            using (var game = new Game("StreamerFriendlyMusicOnly = true"))
            {
                // "off" is out though streamer friendly, "loud" is out by the filter, so only
                // "friendly" remains at 0.1 × 0.5 = 0.05 for every seed.
                game.WriteTracks(Game.TrackListPath, game.Track("off", 0.1f, enabled: false, streamerFriendly: true), game.Track("loud", 0.3f), game.Track("friendly", 0.5f, streamerFriendly: true));
                game.Start(0);
                for (int seed = 0; seed < 10; ++seed)
                {
                    Builder.SetSessionIDSeed(seed);
                    Assert.Equal(0.05f, game.Sources[0].volume, 0.0001f);
                }
            }
        }

        [Fact]
        public void NoTrackLeftOrAMissingLoopClipLogsAnErrorAndPlaysNothing()
        {
            using (var game = new Game())
            {
                game.WriteTracks(Game.TrackListPath, game.Track("off", enabled: false));
                game.Start(1);
                game.Run(MUS_State.Combat, 2);
                // The only track is disabled, so no track is picked and nothing plays.
                Assert.Contains("Couldn't get any music: no music selection? True", game.Log);
                Assert.Empty(game.Plays);
            }

            // A reroll at combat start that fails must not start the track.
            using (var game = new Game("RerollConfig = BeforeCombat"))
            {
                var track = game.Track("a");
                track.Loop = "missing loop.wav";
                game.WriteTracks(Game.TrackListPath, track);
                game.Start(1);
                game.Run(MUS_State.Combat, 2);
                Assert.Contains("loop not found with path: missing loop.wav", game.Log);
                Assert.Empty(game.Plays);
            }
        }

        // The tracks heard in each of a number of combats, each followed by a full fade out.
        static List<List<string>> Combats(Game game, int count)
        {
            // Each combat lasts 5 s, then 4 s of exploration outlasts the default 3 s fade so the
            // next combat starts afresh.
            game.WriteTracks(Game.TrackListPath, Enumerable.Range(0, 8).Select(track => game.Track($"t{track}", intro: 0.5f, loop: 1)).ToArray());
            game.Start(1);
            var combats = new List<List<string>>();
            for (int combat = 0; combat < count; ++combat)
            {
                int before = game.Plays.Count;
                game.Run(MUS_State.Combat, 5);
                game.Run(MUS_State.Exploration, 4);
                // Only plays since this combat began count; "t3 intro" and "t3 loop" both become
                // "t3".
                combats.Add(game.Plays.Skip(before).Select(play => play.Clip.Split(' ')[0]).Distinct().ToList());
            }
            return combats;
        }
    }
}
