using CellMenu;
using GTFO.API.Utilities;
using HarmonyLib;
using Il2CppInterop.Runtime;
using LevelGeneration;
using System.IO;
using UnityEngine;

namespace SimpleCustomCombatMusic
{
    /// <summary>
    /// Harmony patches that create the music component and feed it the session seed.
    /// </summary>
    internal class GameStatePatches
    {
        // Very early, set up MusicData and add our MonoBehaviour scripts to the game so they can be used later
        [HarmonyPatch(typeof(CM_PageRundown_New), nameof(CM_PageRundown_New.PlaceRundown))]
        [HarmonyPrefix]
        [HarmonyWrapSafe]
        public static void PlaceRundown()
        {
            // PlaceRundown can run more than once, so only the first call creates the container
            // and loads the override.
            if (MusicComponent.Current != null)
            {
                return;
            }

            GameObject musicComponentContainer = new GameObject("MusicComponentContainer", Il2CppType.Of<MusicComponent>());
            // Hidden and kept across scene loads so one component lives for the whole game.
            musicComponentContainer.hideFlags = HideFlags.HideAndDontSave;
            GameObject.DontDestroyOnLoad(musicComponentContainer);

            Loader.Logger.LogInfo($"Music component added");

            if (!string.IsNullOrEmpty(Configuration.PersistentPathOverride))
            {
                Loader.Logger.LogMessage("Persistent path override found");
                if (!File.Exists(Configuration.PersistentPathOverride))
                {
                    Loader.Logger.LogError("Override file not found");
                    // A missing override file leaves the current default data in place.
                    return;
                }

                PersistentData<MusicData>.CurrentData = PersistentData<MusicData>.Load(Configuration.PersistentPathOverride);
            }
        }

        // Seed is also generated quite late, so let's generate a session specific seed on SetSessionIDSeed and just reload music selection on it
        [HarmonyPatch(typeof(Builder), nameof(Builder.SetSessionIDSeed))]
        [HarmonyPostfix]
        [HarmonyWrapSafe]
        public static void LoadMusic()
        {
            // Reset must come before ReloadMusicSelection, which draws from the random created
            // here; the same seed gives the same pick.
            MusicComponent.Current.Reset(Builder.SessionSeedRandom.Seed);

            if (Configuration.RerollConfig == eMusicRerollConfig.BetweenDrops)
            {
                MusicComponent.Current.ReloadMusicSelection();
            }
        }
    }
}
