// Stand-in for the two additions of HarmonyX that the plug-in uses and Lib.Harmony lacks.
using System;

namespace HarmonyLib
{
    // A plain marker here; HarmonyX wraps such a patch so that its exceptions are logged.
    [AttributeUsage(AttributeTargets.Method)]
    public class HarmonyWrapSafe : Attribute
    {
    }

    public static class HarmonyXExtensions
    {
        // Patches the annotated methods of one class.
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
