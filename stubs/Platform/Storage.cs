// Stands in for the phone: its isolated storage and settings, kept under DATA/IsolatedStore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using PhoneStandIn;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageFile
    {
        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            Directory.CreateDirectory(PhoneRuntime.StoreFolder);
            return new IsolatedStorageFile();
        }

        // Paths in the phone's form: '\' and '/' both separate, a leading one optional.
        internal static string Full(string path)
        {
            string relative = (path ?? "").Replace('\\', '/').TrimStart('/');
            return Path.Combine(PhoneRuntime.StoreFolder, relative);
        }

        public bool DirectoryExists(string path) { return Directory.Exists(Full(path)); }
        public bool FileExists(string path) { return File.Exists(Full(path)); }
        public void CreateDirectory(string dir) { Directory.CreateDirectory(Full(dir)); }
        /// <summary>
        /// Deleting a folder that is not empty makes Directory.Delete throw IOException here, while
        /// the phone throws IsolatedStorageException.
        /// </summary>
        public void DeleteDirectory(string dir) { Directory.Delete(Full(dir), false); }
        public void DeleteFile(string file) { File.Delete(Full(file)); }

        public IsolatedStorageFileStream CreateFile(string path)
        {
            return new IsolatedStorageFileStream(Full(path), FileMode.Create, FileAccess.ReadWrite);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return new IsolatedStorageFileStream(Full(path), mode, FileAccess.ReadWrite);
        }

        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            return new IsolatedStorageFileStream(Full(path), mode, access);
        }

        // A pattern such as folder\* gives the bare names in that folder, in name order.
        public string[] GetFileNames(string searchPattern)
        {
            return Find(searchPattern, Directory.GetFiles);
        }

        public string[] GetDirectoryNames(string searchPattern)
        {
            return Find(searchPattern, Directory.GetDirectories);
        }

        public string[] GetDirectoryNames()
        {
            return GetDirectoryNames("*");
        }

        private static string[] Find(string searchPattern, Func<string, string, string[]> list)
        {
            string full = Full(searchPattern);
            string folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder))
                return new string[0];
            return list(folder, Path.GetFileName(full)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        internal IsolatedStorageFileStream(string path, FileMode mode, FileAccess access) : base(path, mode, access)
        {
        }
    }

    // One per app run, read from the store's __ApplicationSettings; values keep their types.
    public sealed class IsolatedStorageSettings
    {
        private static IsolatedStorageSettings applicationSettings;
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                    applicationSettings = Read();
                return applicationSettings;
            }
        }

        internal static void Forget()
        {
            applicationSettings = null;
        }

        // The app's close saves the settings it opened, as the phone does.
        internal static void SaveOnClose()
        {
            if (applicationSettings != null)
                applicationSettings.Save();
        }

        private static string FilePath { get { return Path.Combine(PhoneRuntime.StoreFolder, "__ApplicationSettings"); } }

        public object this[string key]
        {
            get
            {
                object value;
                if (!values.TryGetValue(key, out value))
                    throw new KeyNotFoundException(key);
                return value;
            }
            set { values[key] = value; }
        }

        /// <summary>
        /// Each value is written as JSON beside its type and assembly name, while the phone's
        /// settings store values with DataContractSerializer, so a type that saves on the phone may
        /// not round-trip here.
        /// </summary>
        public void Save()
        {
            var saved = new JsonObject();
            foreach (KeyValuePair<string, object> entry in values)
            {
                Type type = entry.Value.GetType();
                saved[entry.Key] = new JsonObject
                {
                    ["type"] = type.FullName + ", " + type.Assembly.GetName().Name,
                    ["value"] = JsonSerializer.SerializeToNode(entry.Value, type, options)
                };
            }
            Directory.CreateDirectory(PhoneRuntime.StoreFolder);
            File.WriteAllText(FilePath, saved.ToJsonString());
        }

        private static IsolatedStorageSettings Read()
        {
            var settings = new IsolatedStorageSettings();
            if (File.Exists(FilePath))
            {
                foreach (KeyValuePair<string, JsonNode> entry in JsonNode.Parse(File.ReadAllText(FilePath)).AsObject())
                {
                    Type type = Type.GetType((string)entry.Value["type"], name => AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == name.Name), null, true);
                    settings.values[entry.Key] = entry.Value["value"].Deserialize(type, options);
                }
            }
            return settings;
        }
    }
}
