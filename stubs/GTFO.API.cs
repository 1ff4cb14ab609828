// Stand-in for GTFO-API, a modding library that is not served: data kept as JSON files, and audio
// clips read from WAV files in the game folder.
using BepInEx;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace GTFO.API
{
    public static class AssetAPI
    {
        // The clip at a path under the game folder, its length taken from the WAV header; null
        // where there is no such file.
        public static T GetLoadedAsset<T>(string path) where T : Object
        {
            if (!File.Exists(path))
            {
                return null;
            }

            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                // Chunks follow "RIFF", the file's size and "WAVE".
                reader.BaseStream.Position = 12;
                int byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        reader.BaseStream.Position += 8;
                        byteRate = reader.ReadInt32();
                    }
                    else if (id == "data")
                    {
                        return new AudioClip(Path.GetFileNameWithoutExtension(path), (float)size / byteRate) as T;
                    }
                    reader.BaseStream.Position = next;
                }
            }

            return null;
        }
    }
}

namespace GTFO.API.Utilities
{
    public class PersistentData<T> where T : PersistentData<T>, new()
    {
        static T currentData;

        // Loaded on first use from the type's own file under the BepInEx folder.
        public static T CurrentData
        {
            get => currentData ??= Load(Path.Combine(Paths.BepInExRootPath, "PersistentData", typeof(T).Name + ".json"));
            set => currentData = value;
        }

        public static T Load(string path)
        {
            if (File.Exists(path))
            {
                return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
            }

            var data = new T();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
            return data;
        }
    }
}
