// Stand-in for the Unity engine, which is not on these machines: objects and components that keep
// state only, audio sources that print what they play, and a frame loop that the host drives
// through Engine.
using Il2CppInterop.Runtime.Injection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public class Object
    {
        static int lastInstanceID;
        readonly int instanceID = ++lastInstanceID;
        bool destroyed;

        public string name { get; set; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceID;

        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.components.ToList().ForEach(Destroy);
                Engine.gameObjects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }

            obj.destroyed = true;
        }

        // No scene is ever unloaded here, so every object already lives for the whole game.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static implicit operator bool(Object obj) => obj is object && !obj.destroyed;

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object obj && this == obj;

        public override int GetHashCode() => instanceID;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Il2CppSystem.Type[] components)
        {
            this.name = name;
            Engine.gameObjects.Add(this);
            foreach (Il2CppSystem.Type type in components)
            {
                AddComponent(type.ManagedType);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            // As in the IL2CPP runtime, a plug-in's own MonoBehaviour must be registered first.
            if (typeof(MonoBehaviour).IsAssignableFrom(type) && !ClassInjector.Registered.Contains(type))
            {
                throw new ArgumentException($"{type} is not registered in Il2Cpp");
            }

            var component = (Component)Activator.CreateInstance(type, new object[] { IntPtr.Zero });
            component.gameObject = this;
            components.Add(component);
            component.SendMessage("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public Component(IntPtr ptr)
        {
        }

        public GameObject gameObject { get; internal set; }

        // Calls a message such as Awake or Update where the component's class has it.
        internal void SendMessage(string message, params object[] args)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
        }
    }

    public class MonoBehaviour : Component
    {
        public MonoBehaviour(IntPtr ptr) : base(ptr)
        {
        }
    }

    public static class Time
    {
        internal static double clock;

        public static float realtimeSinceStartup => (float)clock;

        public static float deltaTime { get; internal set; }
    }

    public class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class AudioSource : Component
    {
        float level = 1;
        bool started;
        double startTime;

        public AudioSource(IntPtr ptr) : base(ptr)
        {
        }

        public AudioClip clip { get; set; }

        public bool playOnAwake { get; set; }

        public bool loop { get; set; }

        public float volume
        {
            get => level;
            set => level = Math.Clamp(value, 0f, 1f);
        }

        public bool isPlaying => started && clip && (loop || Time.clock < startTime + clip.length);

        public void Play()
        {
            started = true;
            startTime = Time.clock;
            Print("plays");
        }

        public void Stop()
        {
            started = false;
            Print("stops");
        }

        void Print(string what)
        {
            Console.WriteLine($"{Time.realtimeSinceStartup:F2}s AudioSource {GetInstanceID()} {what} {(clip ? clip.name : "-")} at volume {volume:F3}");
        }
    }

    // Stand-in only: the engine's player loop, which the host runs frame by frame.
    public static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();

        // The live components of a type, for the host to look at.
        public static List<T> Components<T>() where T : Component => gameObjects.SelectMany(o => o.components).OfType<T>().ToList();

        public static void RunFrame(float deltaTime)
        {
            Time.clock += deltaTime;
            Time.deltaTime = deltaTime;
            Components<MonoBehaviour>().ForEach(behaviour => behaviour.SendMessage("Update"));
        }

        public static void SetFocus(bool hasFocus)
        {
            Components<MonoBehaviour>().ForEach(behaviour => behaviour.SendMessage("OnApplicationFocus", hasFocus));
        }
    }
}
