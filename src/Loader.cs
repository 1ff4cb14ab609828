/*
 * Plugin entry point: Load publishes the BepInEx logger for other classes, binds configuration
 * before the patches that read it are applied, and registers MusicComponent with the IL2CPP
 * runtime so the rundown patch can create a GameObject carrying it.
 */
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;

namespace SimpleCustomCombatMusic
{
    [BepInPlugin(GUID, MODNAME, VERSION)]
    [BepInDependency("dev.gtfomodding.gtfo-api", BepInDependency.DependencyFlags.HardDependency)]
    public class Loader : BasePlugin
    {
        public const string MODNAME = "SimpleCustomCombatMusic";
        public const string AUTHOR = "Jalvora";
        public const string GUID = "com.Jalvora." + MODNAME;
        public const string VERSION = "1.0.0";

        public static ManualLogSource Logger;

        public override void Load()
        {
            // Assigned first so the later steps can log.
            Logger = Log;
            Log.LogMessage($"Loading {MODNAME}");

            Configuration.CreateAndBindAll();

            new Harmony(MODNAME).PatchAll(typeof(GameStatePatches));

            ClassInjector.RegisterTypeInIl2Cpp<MusicComponent>();

            Log.LogMessage($"Loaded {MODNAME}");
        }
    }
}
