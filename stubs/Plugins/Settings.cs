// Replacement of Plugin.Settings (Xam.Plugins.Settings): values kept in an XML file in the user's data folder,
// or at the path in the LANTANO_SETTINGS environment variable. Read on each get, written on each update.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        static readonly object sync = new object();

        static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("LANTANO_SETTINGS");
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LantanoMaintenance", "settings.xml")
                    : path;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (sync)
                return (string)Find(Load(), key)?.Attribute("value") ?? defaultValue;
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            var text = GetValueOrDefault(key, (string)null);
            return text == null ? defaultValue : bool.Parse(text);
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (sync)
            {
                var root = Load();
                var entry = Find(root, key);
                if (entry == null)
                    root.Add(entry = new XElement("add", new XAttribute("key", key)));
                // A null value is kept as an empty string, so a later get returns "" and not the
                // default; the plugin removes the key on null instead.
                entry.SetAttributeValue("value", value ?? string.Empty);
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                root.Save(path);
                return true;
            }
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            return AddOrUpdateValue(key, value.ToString());
        }

        static XElement Load()
        {
            var path = FilePath;
            return File.Exists(path) ? XElement.Load(path) : new XElement("settings");
        }

        static XElement Find(XElement root, string key)
        {
            return root.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == key);
        }
    }
}
