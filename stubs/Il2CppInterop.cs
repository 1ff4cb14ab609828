// Stand-in for Il2CppInterop, which joins managed plug-ins to the game's IL2CPP runtime.
using System;
using System.Collections.Generic;

namespace Il2CppSystem
{
    public class Type
    {
        internal Type(System.Type managedType)
        {
            ManagedType = managedType;
        }

        internal System.Type ManagedType { get; }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new Il2CppSystem.Type(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        internal static readonly HashSet<Type> Registered = new HashSet<Type>();

        /// <summary>
        /// Only records the type; Il2CppInterop injects the class into the IL2CPP runtime.
        /// </summary>
        public static void RegisterTypeInIl2Cpp<T>() where T : class
        {
            Registered.Add(typeof(T));
        }
    }
}
