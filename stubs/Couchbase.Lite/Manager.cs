// Working replacement of Couchbase Lite 1.x (not served here): the manager that opens databases in the device's data folder.
using System;
using System.IO;

namespace Couchbase.Lite
{
    public class CouchbaseLiteException : Exception
    {
        public CouchbaseLiteException(string message) : base(message) { }
    }

    public class DatabaseOptions
    {
        public bool Create { get; set; }
        public string StorageType { get; set; }
    }

    public class Manager
    {
        public static Manager SharedInstance { get; } = new Manager();

        /// <summary>The engine used when the options name none.</summary>
        public string StorageType { get; set; } = StorageEngineTypes.SQLite;

        /// <summary>
        /// Each open reads the data folder afresh (EXPO_DEVICE_DATA, else .device-data) and loads the
        /// database's file from it, so data written earlier, by this run or another, is there.
        /// </summary>
        public Database OpenDatabase(string name, DatabaseOptions options)
        {
            var engine = options?.StorageType ?? StorageType;
            if (!Engines.Has(engine))
                throw new CouchbaseLiteException("Storage engine " + engine + " is not registered");
            var dir = Path.Combine(Environment.GetEnvironmentVariable("EXPO_DEVICE_DATA") ?? ".device-data", "couchbase");
            var file = Path.Combine(dir, name + ".cblite.json");
            if (!File.Exists(file) && options?.Create != true)
                throw new CouchbaseLiteException("Database " + name + " does not exist");
            return new Database(file);
        }
    }
}
