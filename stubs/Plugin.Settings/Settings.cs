// Stands in for Plugin.Settings (Xam.Plugins.Settings): the app's key/value settings store. Values
// are kept in Settings.json in the app's files folder (Environment.SpecialFolder.Personal, made on
// the first write), which is looked up again on every access.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        /// <summary>The stored value, or defaultValue when the key is absent or holds null.</summary>
        string GetValueOrDefault(string key, string defaultValue);

        void AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            readonly object gate = new object();

            static string FilePath =>
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "Settings.json");

            static Dictionary<string, string> Read(string path) =>
                File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();

            public string GetValueOrDefault(string key, string defaultValue)
            {
                lock (gate)
                    return Read(FilePath).TryGetValue(key, out var value) && value != null ? value : defaultValue;
            }

            public void AddOrUpdateValue(string key, string value)
            {
                lock (gate)
                {
                    var path = FilePath;
                    var values = Read(path);
                    values[key] = value;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
                }
            }
        }
    }
}
