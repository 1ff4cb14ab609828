/*
 * Reads the plugin's settings from SimpleCustomCombatMusic.cfg in the BepInEx config folder and
 * copies each value into a public static field that the rest of the plugin reads directly.
 * CreateAndBindAll must run before those fields are used, and until then they hold their type
 * defaults. Each value is read once at bind time, so the static fields do not see edits made to
 * the file after startup.
 */
using BepInEx.Configuration;
using System;
using System.IO;

namespace SimpleCustomCombatMusic
{
    public static class Configuration
    {
        public static string PersistentPathOverride;
        public static bool StreamerFriendlyMusicOnly;
        public static float VolumeMultiplier;
        public static float FadeOutLength;
        public static eMusicRerollConfig RerollConfig;

        public static void CreateAndBindAll()
        {
            // The true argument has BepInEx save the file when it is created, so a missing file
            // appears on disk.
            ConfigFile config = new ConfigFile(Path.Combine(BepInEx.Paths.ConfigPath, "SimpleCustomCombatMusic.cfg"), true);
            BindAll(config);
        }

        private static void BindAll(ConfigFile config)
        {
            BindVolumeMultiplier(config);
            BindFadeOutLength(config);
            BindPersistentPathOverride(config);
            BindStreamerFriendlyMusicOnly(config);
            BindRerollConfig(config);
        }

        private static void BindVolumeMultiplier(ConfigFile config)
        {
            string sectionKey = "General Settings";
            string keyName = "VolumeMultiplier";
            var defaultValue = 0.1f;
            string description = "Volume multiplier for all music selections";
#pragma warning disable CS0618 // Type or member is obsolete
            // Example: with the default 0.1 and a track Volume of 0.8, ReloadMusicSelection sets a
            // peak volume of 0.08.
            VolumeMultiplier = config.Bind(new ConfigDefinition(sectionKey, keyName), defaultValue, new ConfigDescription(description)).Value;
#pragma warning restore CS0618 // Type or member is obsolete
        }

        private static void BindFadeOutLength(ConfigFile config)
        {
            string sectionKey = "General Settings";
            string keyName = "FadeOutLength";
            // This is an int literal, so the entry is bound and stored as a whole number of
            // seconds and widened to float on assignment. ContinueFadeout divides the peak volume
            // by it to get the fade rate.
            var defaultValue = 3;
            string description = "How long it takes for music to fade out when combat stops.";
#pragma warning disable CS0618 // Type or member is obsolete
            FadeOutLength = config.Bind(new ConfigDefinition(sectionKey, keyName), defaultValue, new ConfigDescription(description)).Value;
#pragma warning restore CS0618 // Type or member is obsolete
        }

        private static void BindPersistentPathOverride(ConfigFile config)
        {
            string sectionKey = "General Settings";
            string keyName = "PersistentPathOverride";
            // An empty value means no override is applied and the rundown patch skips its file
            // existence check.
            string defaultValue = "";
            string description = "Override path for music selection. Can be used for mods that introduce different music";
#pragma warning disable CS0618 // Type or member is obsolete
            PersistentPathOverride = config.Bind(new ConfigDefinition(sectionKey, keyName), defaultValue, new ConfigDescription(description)).Value;
#pragma warning restore CS0618 // Type or member is obsolete
        }

        private static void BindStreamerFriendlyMusicOnly(ConfigFile config)
        {
            string sectionKey = "General Settings";
            string keyName = "StreamerFriendlyMusicOnly";
            bool defaultValue = false;
            string description = "Only select music that is marked as streamer-friendly";
            StreamerFriendlyMusicOnly = config.Bind(new ConfigDefinition(sectionKey, keyName), defaultValue, new ConfigDescription(description)).Value;
        }

        private static void BindRerollConfig(ConfigFile config)
        {
            string sectionKey = "General Settings";
            string keyName = "RerollConfig";
            // BetweenDrops picks a track once per session seed, while the other modes make Update
            // reselect before combat.
            var defaultValue = eMusicRerollConfig.BetweenDrops;
            string description = "When to reroll music selection";

            RerollConfig = config.Bind(new ConfigDefinition(sectionKey, keyName), defaultValue, new ConfigDescription(description)).Value;
        }
    }
}
