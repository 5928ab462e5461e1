// Stand-in for the phone's IsolatedStorageSettings: a dictionary kept in .NET's isolated storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings current;
        private readonly Dictionary<string, object> values;

        private IsolatedStorageSettings(Dictionary<string, object> values) { this.values = values; }

        public static IsolatedStorageSettings ApplicationSettings => current ?? (current = Read());

        public object this[string key] { get => values[key]; set => values[key] = value; }
        public bool Contains(string key) => values.ContainsKey(key);
        public void Add(string key, object value) => values.Add(key, value);
        public bool Remove(string key) => values.Remove(key);

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream stream = store.CreateFile(FileName))
                Serializer().WriteObject(stream, values);
        }

        private static Dictionary<string, object> Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return new Dictionary<string, object>();
                using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Open))
                    return (Dictionary<string, object>)Serializer().ReadObject(stream);
            }
        }

        private static IsolatedStorageSettings Read() => new IsolatedStorageSettings(Load());

        /// <summary>
        /// The serializer knows only these six value types, so Save throws on a value of any other
        /// type; the phone's settings class also writes other serializable types.
        /// </summary>
        private static DataContractSerializer Serializer() => new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(string), typeof(bool), typeof(int), typeof(long), typeof(double), typeof(DateTime) });
    }
}
