// Working replacement of Couchbase Lite 1.x (not served here): the storage engine plugins, which enable their engine when registered.
using System.Collections.Generic;

namespace Couchbase.Lite
{
    public static class StorageEngineTypes
    {
        public const string SQLite = "SQLite";
        public const string ForestDB = "ForestDB";
    }

    static class Engines
    {
        internal static readonly HashSet<string> Registered = new HashSet<string>();
        internal static void Add(string name) { lock (Registered) Registered.Add(name); }
        internal static bool Has(string name) { lock (Registered) return Registered.Contains(name); }
    }
}

namespace Couchbase.Lite.Storage.CustomSQLite
{
    public static class Plugin { public static void Register() => Engines.Add(StorageEngineTypes.SQLite); }
}

namespace Couchbase.Lite.Storage.ForestDB
{
    public static class Plugin { public static void Register() => Engines.Add(StorageEngineTypes.ForestDB); }
}
