// Stand-in for Android.App, Android.Content (+ .PM, .Res) and Android.Preferences: activities, the
// application, dialogs, intents and shared preferences, run by the device engine (Engine.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        internal static readonly Application App = new Application();
        public static Context Context => App;
        public static System.Threading.SynchronizationContext SynchronizationContext => Device.Context;
    }

    public class Activity : Context
    {
        internal View content, focus;
        internal Activity caller;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;

        public Intent Intent { get; set; }
        public Application Application => Application.App;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        internal string Label => GetType().GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>().FirstOrDefault()?.Label;

        /// <summary>The view last typed into, else the first text field of the screen (it gets focus on show).</summary>
        public View CurrentFocus => focus ?? Inflater.All(content).FirstOrDefault(v => v is Android.Widget.EditText);

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void SetContentView(int layoutResID) => SetContentView(Inflater.Inflate(this, "Layout", layoutResID));
        public virtual void SetContentView(View view) { content = view; focus = null; }
        public View FindViewById(int id) => content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Device.Ui(action);
        public override void StartActivity(Intent intent) => Device.StartActivity(intent, this, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(intent, this, requestCode);
        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        public void Finish() => Device.Post(() => Device.Finish(this));
        /// <summary>
        /// Nothing happens in this stub; in Android this call has the options menu recreated.
        /// </summary>
        public void InvalidateOptionsMenu() { }
    }

    /// <summary>A window over an activity (or over everything when its context is the application).</summary>
    public class Dialog : Java.Lang.Object
    {
        internal readonly Context owner;
        internal bool cancelable = true;
        internal string title, message;
        internal readonly List<(string text, EventHandler<DialogClickEventArgs> handler, int which)> buttons = new();

        public Dialog(Context context) { owner = context; }
        public Window Window { get; } = new Window();
        public void SetCancelable(bool flag) => cancelable = flag;
        public void Show() => Device.Ui(() => { if (!Device.Dialogs.Contains(this)) Device.Dialogs.Add(this); });
        public void Hide() => Device.Ui(() => Device.Dialogs.Remove(this));
        public void Cancel() => Hide();
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public void SetMessage(string message) => this.message = message;
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";

        public virtual void StartActivity(Intent intent) => Device.StartActivity(intent, null, -1);
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources { get; } = new Resources();

        public Java.Lang.Object GetSystemService(string name) =>
            name == LayoutInflaterService ? new LayoutInflater(this) : name == InputMethodService ? new InputMethodManager() : null;
    }

    [Flags]
    public enum ActivityFlags { ExcludeFromRecents = 0x00800000, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        internal Type component;
        readonly Dictionary<string, string> extras = new();

        public Intent() { }
        public Intent(Context packageContext, Type type) { component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;
        public Intent SetClass(Context packageContext, Type type) { component = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// The flags are ignored and the intent is returned unchanged; in Android they are stored
        /// on the intent and change how the activity is launched.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>Preferences kept as a JSON object in &lt;data folder&gt;/shared_prefs/&lt;name&gt;.json.</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object gate = new();
        readonly string name;
        readonly Dictionary<string, string> pending = new();
        public SharedPreferences(string name) { this.name = name; }

        string File => Path.Combine(Device.DataFolder, "shared_prefs", name + ".json");

        Dictionary<string, string> Load() =>
            System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new();

        public string GetString(string key, string defValue)
        {
            lock (gate) return Load().TryGetValue(key, out var v) ? v : defValue;
        }

        public ISharedPreferencesEditor Edit() => new SharedPreferences(name);
        public ISharedPreferencesEditor PutString(string key, string value) { pending[key] = value; return this; }

        public bool Commit()
        {
            lock (gate)
            {
                var all = Load();
                foreach (var p in pending) all[p.Key] = p.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(File));
                System.IO.File.WriteAllText(File, JsonSerializer.Serialize(all));
            }
            // This stub always returns true, and a failed write throws instead; Android's Commit
            // returns false when the write fails.
            return true;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { KeyboardHidden = 0x20, Navigation = 0x40, Orientation = 0x80, ScreenSize = 0x400 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object { }

    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    /// <summary>The app's Assets folder, carried next to its assembly.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal string PathOf(string asset) => Path.Combine(Inflater.AppDir, "Assets", asset);
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>
        /// The context is ignored and every caller gets the file named default; Android names the
        /// default preferences file after the app's package.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences("default");
    }
}
