// Stand-in for BepInEx 6, the plug-in loader, which is not on these machines: the members that the
// plug-in calls, with a plain config file of [section] headers and "key = value" lines.
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Keeps only Name here; GUID and Version are dropped, while BepInEx's BepInPlugin exposes
        /// all three.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        /// <summary>
        /// Both arguments are ignored in this stub, while BepInEx keeps the dependency's GUID and
        /// flags on the attribute.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
        }
    }

    public static class Paths
    {
        // The game folder is the current directory.
        public static string BepInExRootPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");

        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Read-only here, while in BepInEx Value can also be set, which updates the entry and can
        /// save the file.
        /// </summary>
        public T Value { get; }
    }

    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();
        readonly List<(ConfigDefinition Definition, ConfigDescription Description, string Value)> bound = new List<(ConfigDefinition, ConfigDescription, string)>();

        public ConfigFile(string path, bool saveOnInit)
        {
            this.path = path;

            if (File.Exists(path))
            {
                string section = "";
                foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
                {
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (!line.StartsWith("#") && equals > 0)
                    {
                        stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                    }
                }
            }

            if (saveOnInit)
            {
                Save();
            }
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            T value = defaultValue;
            if (stored.TryGetValue((configDefinition.Section, configDefinition.Key), out string text))
            {
                try
                {
                    value = (T)converter.ConvertFromInvariantString(text);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException)
                {
                    // A value that doesn't parse as T leaves the default.
                }
            }

            bound.Add((configDefinition, configDescription, converter.ConvertToInvariantString(value)));
            Save();
            return new ConfigEntry<T>(value);
        }

        void Save()
        {
            var lines = new List<string>();
            foreach (var section in bound.GroupBy(entry => entry.Definition.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var entry in section)
                {
                    lines.Add("");
                    lines.Add($"## {entry.Description.Description}");
                    lines.Add($"{entry.Definition.Key} = {entry.Value}");
                }
                lines.Add("");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogMessage(object data) => Log("Message", data);

        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// Writes straight to the console, while BepInEx hands each entry to its log listeners,
        /// such as its console and log file.
        /// </summary>
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            Log = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        public ManualLogSource Log { get; }

        public abstract void Load();
    }
}
