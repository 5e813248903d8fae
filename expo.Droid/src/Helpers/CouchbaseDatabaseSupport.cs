/*
 * Opens the app's local Couchbase Lite database on the ForestDB engine, creating it if absent,
 * after registering the storage plugins.
 */
using Couchbase.Lite;


namespace expo.Droid.Helpers
{
    public class CouchbaseDatabaseSupport
    {
        public static string dbName = "expo";

        public static Database SetupLocalStorage()
        {
            // register native Forest DB storage engine plugin
            Couchbase.Lite.Storage.CustomSQLite.Plugin.Register();
            Couchbase.Lite.Storage.ForestDB.Plugin.Register();

            var manager = Manager.SharedInstance;
            manager.StorageType = "ForestDB";
            Database database = null;
            var options = new DatabaseOptions()
            {
                Create = true,
                StorageType = StorageEngineTypes.ForestDB // use ForestDB native storage engine
            };
            // A failed open is retried once with the same options; if the retry also throws, the
            // exception reaches the caller.
            try
            {
                database = manager.OpenDatabase(dbName, options);
            }
            catch
            {
                database = manager.OpenDatabase(dbName, options);
            }
            return database;
        }
    }
}
