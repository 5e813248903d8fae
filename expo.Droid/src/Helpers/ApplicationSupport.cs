/*
 * Wires the app's services into the shared container and runs one background sync over them.
 * RegisterServices opens the local database and registers storage, online and device-info
 * services. StartSync then resolves the storage and online services to build the sync loop.
 */
using System;
using Android.App;
using Android.Preferences;
using Couchbase.Lite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using expo.Utility;
using Unity;
using Android.Graphics;
using Android.Views.InputMethods;
using expo.Droid.Adapters;
using Android.Support.Design.Widget;
using Android.Hardware.Camera2;
using Android.Util;
using expo.Models;
using expo.Services;
using Android.AccessibilityServices;
using ZXing.Net.Mobile.Android;
using Android.Graphics.Drawables;

namespace expo.Droid.Helpers
{
    public class ApplicationSupport
    {
        /// <summary>
        /// Held statically so the sync is created and started at most once per process; later
        /// StartSync calls find it set and do nothing.
        /// </summary>
        static IBackgroundService syncService;

        public ApplicationSupport()
        {
        }


        /// <summary>
        /// The sync runs every 3000 ms. RegisterServices must have run
        /// first or the resolves fail.
        /// </summary>
        public static void StartSync()
        {
            if (syncService == null)
            {
                var onlineService = ServiceContainer.Current.Resolve<IOnlineService>();
                var store = ServiceContainer.Current.Resolve<IStorageService>();
                syncService = new BackgroundService(store, onlineService);
                syncService.Start(3000);
            }
        }

     

        public static void RegisterServices()
        {
            // Opened once here and captured below, so every call through the data service's
            // factory returns this same database.
            var couchDb = CouchbaseDatabaseSupport.SetupLocalStorage();


            // Save and read delegates backed by the default shared preferences; a missing key
            // reads back as an empty string.
            var saveStr = new Action<string, string>(
                (code, value) =>
                {
                    Application.Context.SaveString(code, value);
                }
            );

            var retStr = new Func<string, string>(
                (code) =>
                {
                    return Application.Context.GetString(code);
                }
            );

            var dataService = new CouchBaseDataService(
                    () =>
                    {
                        return couchDb;
                    },
                    saveStr,
                    retStr
            );


            // Storage is registered as this one instance, shared by every resolve, while the
            // online and device-info types are built anew on each resolve.
            ServiceContainer.Current.RegisterInstance<IStorageService>(dataService);

            ServiceContainer.Current.RegisterType<IOnlineService, GenericDataService>();
            ServiceContainer.Current.RegisterType<IDeviceInfoService, DeviceInfoService>();
        }

    }
}
