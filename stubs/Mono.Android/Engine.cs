// Stand-in for the Android OS itself: the device engine. One UI thread with its message loop and
// SynchronizationContext, the activity stack and lifecycle, dialogs, the scanner's camera, and the
// driver (Device) through which the device program and the tests use the screens.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;

namespace Android.Host
{
    /// <summary>A list whose rows are laid out from its adapter: rows by position name, and a tap on one.</summary>
    interface IRows
    {
        Dictionary<string, View> Rows();
        string Tap(string position, View row);
    }

    /// <summary>
    /// The device: Start(app) launches the app's MainLauncher activity; Run(command) does what a person
    /// does at the screen and returns what the command prints (errors and crashes included), once the UI
    /// thread is idle. Commands: screen, type &lt;id&gt; &lt;text&gt;, done &lt;id&gt;, tap &lt;id&gt;,
    /// tap &lt;list&gt; &lt;row&gt; [&lt;id&gt;], tap home, expand &lt;list&gt; &lt;group&gt;, menu &lt;item&gt;,
    /// button &lt;text&gt;, back, scan &lt;code&gt;, wait &lt;ms&gt;, quit.
    /// </summary>
    public static class Device
    {
        sealed class Looper : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly BlockingCollection<Action> queue = new();
        static readonly List<string> log = new();
        static Thread ui;
        static int pending, busy;
        internal static readonly SynchronizationContext Context = new Looper();
        internal static readonly List<Activity> Stack = new();
        internal static readonly List<Dialog> Dialogs = new();
        internal static TaskCompletionSource<ZXing.Result> Scan;

        public static Assembly App { get; private set; }

        /// <summary>Where shared preferences (and the local database) live: EXPO_DEVICE_DATA, else .device-data.</summary>
        public static string DataFolder => Environment.GetEnvironmentVariable("EXPO_DEVICE_DATA") ?? ".device-data";

        static Activity Top => Stack.LastOrDefault();
        static IEnumerable<Dialog> Shown() => Dialogs.Where(d => !(d.owner is Activity) || d.owner == Top);

        /// <summary>Starts the app afresh: clears the screens and launches its MainLauncher activity.</summary>
        public static void Start(Assembly app)
        {
            App = app;
            var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() =>
            {
                Stack.Clear();
                Dialogs.Clear();
                Scan = null;
                Launch(new Intent(Application.Context, main), null, -1);
            });
            WaitIdle();
        }

        public static string Run(string commandLine)
        {
            var (cmd, rest) = Split(commandLine ?? "");
            string result = "";
            if (cmd == "wait") Thread.Sleep(int.TryParse(rest, out var ms) ? ms : 0);
            else if (Thread.CurrentThread == ui) result = Exec(cmd, rest);
            else Post(() => result = Exec(cmd, rest));
            if (Thread.CurrentThread != ui) WaitIdle();
            lock (log)
            {
                var lines = new[] { result }.Concat(log).Where(l => l != "").ToList();
                log.Clear();
                return string.Join("\n", lines);
            }
        }

        /// <summary>Shows the screen until it holds the text, for at most the given time; returns the last screen.</summary>
        public static string WaitFor(string text, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            var screen = Run("screen");
            while (!screen.Contains(text) && DateTime.UtcNow < end)
            {
                var log = Run("wait 50");
                screen = Run("screen") + (log == "" ? "" : "\n" + log);
            }
            return screen;
        }

        internal static void Post(Action action)
        {
            lock (queue)
                if (ui == null)
                {
                    ui = new Thread(Loop) { IsBackground = true, Name = "ui" };
                    ui.Start();
                }
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        internal static void Ui(Action action)
        {
            if (Thread.CurrentThread == ui) action();
            else Post(action);
        }

        internal static void Busy(int delta) => Interlocked.Add(ref busy, delta);

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Crash(e); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        /// <summary>An exception from app code is logged as a crash line and the device goes on.</summary>
        internal static void Crash(Exception e)
        {
            // Unlike Android, where an uncaught exception on the UI thread ends the app's process,
            // the app keeps running here.
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            var frames = (e.StackTrace ?? "").Split('\n').Select(f => f.Trim());
            var at = frames.FirstOrDefault(f => !Regex.IsMatch(f, @"^at (Android|Java|System|ZXing)\.")) ?? frames.First();
            Log($"crash: {e.GetType().FullName}: {e.Message} {at}");
        }

        static void Log(string line)
        {
            lock (log)
                if (log.LastOrDefault() != line) log.Add(line);
        }

        static void WaitIdle()
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            for (int quiet = 0; quiet < 3 && DateTime.UtcNow < end; Thread.Sleep(10))
                quiet = Volatile.Read(ref pending) == 0 && Volatile.Read(ref busy) == 0 ? quiet + 1 : 0;
        }

        internal static void StartActivity(Intent intent, Activity caller, int requestCode) => Post(() => Launch(intent, caller, requestCode));

        static void Launch(Intent intent, Activity caller, int requestCode)
        {
            if (intent.component == null)
            {
                // Android throws ActivityNotFoundException when no activity handles an intent.
                // Here an intent without a component class is only logged, as an opened link for
                // ActionView or otherwise as no activity.
                Log(intent.Action == Intent.ActionView ? "opened " + intent.Data : "no activity for " + intent.Action);
                return;
            }
            Top?.OnPause();
            if (Top?.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Stack.Remove(Top);
            var activity = (Activity)Activator.CreateInstance(intent.component);
            activity.Intent = intent;
            activity.caller = caller;
            activity.requestCode = requestCode;
            Stack.Add(activity);
            // Only OnCreate, always with a null bundle, and OnResume run here; Android also calls
            // OnStart between them.
            activity.OnCreate(null);
            activity.OnResume();
        }

        /// <summary>Removes the activity; when it was on top, it pauses and the one below gets its result, then resumes.</summary>
        internal static void Finish(Activity activity)
        {
            int i = Stack.IndexOf(activity);
            if (i < 0) return;
            Stack.RemoveAt(i);
            Dialogs.RemoveAll(d => d.owner == activity);
            // An activity that was not on top leaves without any lifecycle call, and the top one
            // gets only OnPause. Android would go on to stop and destroy a finishing activity, and
            // no OnStop or OnDestroy ever runs here.
            if (i < Stack.Count) return;
            activity.OnPause();
            if (Top == null) return;
            if (activity.requestCode >= 0 && activity.caller == Top)
                Top.OnActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
            Top.OnResume();
        }

        static (string, string) Split(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            return (parts[0], parts.Length > 1 ? parts[1].Trim() : "");
        }

        static string Exec(string cmd, string rest)
        {
            var top = Top;
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            foreach (var list in Inflater.All(top?.content).OfType<IRows>().Where(l => IsShown((View)l))) RowsOf(list);
            var dialog = Shown().LastOrDefault();
            switch (cmd)
            {
                case "": return "";
                case "screen": return Screen();
                case "quit":
                    Stack.Clear();
                    Dialogs.Clear();
                    return "bye";
                case "scan":
                case "back" when Scan != null:
                    if (Scan == null) return "error: the scanner is not open";
                    var scan = Scan;
                    Scan = null;
                    // The typed code becomes the result as it stands, and its format comes from
                    // length alone: 8 characters give EAN_8, any other length EAN_13. No image is
                    // decoded, as a real scan would do.
                    scan.SetResult(cmd == "back" ? null : new ZXing.Result(rest, null, null, rest.Length == 8 ? ZXing.BarcodeFormat.EAN_8 : ZXing.BarcodeFormat.EAN_13));
                    return "";
                case "back":
                    if (dialog != null)
                    {
                        if (dialog.cancelable) Dialogs.Remove(dialog);
                        return "";
                    }
                    var drawer = Inflater.All(top?.content).OfType<DrawerLayout>().FirstOrDefault(d => d.IsOpen);
                    if (drawer != null) drawer.CloseDrawers();
                    else top?.OnBackPressed();
                    return top == null ? "error: no screen" : "";
                case "button":
                    var button = dialog?.buttons.FirstOrDefault(b => b.text == rest);
                    if (button?.text == null) return $"error: no dialog button {rest}";
                    Dialogs.Remove(dialog);
                    button.Value.handler?.Invoke(dialog, new DialogClickEventArgs(button.Value.which));
                    return "";
            }
            if (top == null) return "error: no screen";
            if (Scan != null) return "error: the scanner is open (scan <code> or back)";
            if (dialog != null) return "error: a dialog is open (button <text> or back)";
            var view = Find(top.content, args.FirstOrDefault());
            switch (cmd)
            {
                case "type":
                case "done":
                    if (!(view is EditText edit)) return $"error: no text field {args.FirstOrDefault()}";
                    top.focus = edit;
                    if (cmd == "done") edit.OnEditorAction(ImeAction.Done);
                    else edit.Text = Split(rest).Item2;
                    return "";
                case "tap":
                    if (rest == "home" && top is AppCompatActivity a && a.SupportActionBar.HomeAsUp)
                    {
                        top.OnOptionsItemSelected(new Views.MenuItem(Android.Resource.Id.Home, "home", null));
                        return "";
                    }
                    if (view == null) return $"error: no view {rest}";
                    if (args.Length == 1)
                    {
                        if (view is EditText) top.focus = view;
                        return Click(view);
                    }
                    if (!(view is IRows rows)) return $"error: {args[0]} is not a list";
                    var row = RowsOf(rows).GetValueOrDefault(args[1]);
                    if (row == null) return $"error: {args[0]} has no row {args[1]}";
                    if (args.Length == 2) return rows.Tap(args[1], row);
                    var inRow = Find(row, args[2]);
                    return inRow == null ? $"error: no view {args[2]} in row {args[1]}" : Click(inRow);
                case "expand":
                    if (!(view is ExpandableListView el) || args.Length < 2 || !int.TryParse(args[1], out var g) || !RowsOf(el).ContainsKey(args[1]))
                        return "error: expand <list> <group>";
                    el.ExpandGroup(g);
                    return "";
                case "menu":
                    var nav = Inflater.All(top.content).OfType<NavigationView>().FirstOrDefault(IsShown);
                    if (nav == null) return "error: the drawer is closed";
                    var item = nav.menu.Items.FirstOrDefault(i => i.Visible && i.IdName == rest);
                    if (item == null) return $"error: no menu item {rest}";
                    nav.Select(item);
                    return "";
            }
            return "error: unknown command " + cmd;
        }

        /// <summary>A list whose adapter throws shows no rows (the crash is logged) and the screen goes on.</summary>
        static Dictionary<string, View> RowsOf(IRows list)
        {
            try { return list.Rows(); }
            catch (Exception e)
            {
                Crash(e);
                return new Dictionary<string, View>();
            }
        }

        internal static string Click(View view)
        {
            if (!view.Enabled) return $"error: {view.IdName ?? "row"} is disabled";
            view.PerformClick();
            return "";
        }

        static View Find(View root, string id) => Inflater.All(root).FirstOrDefault(v => id != null && v.IdName == id && IsShown(v));

        static bool IsShown(View v)
        {
            for (; v != null; v = v.Parent)
                if (v.Visibility != ViewStates.Visible || v.Parent is DrawerLayout d && d.Children.IndexOf(v) > 0 && !d.IsOpen) return false;
            return true;
        }

        static string Screen()
        {
            var top = Top;
            if (top == null) return "no screen (the app is closed)";
            var sb = new StringBuilder($"{top.GetType().Name} {Q(top.Label)}\n");
            if (top is AppCompatActivity a && a.SupportActionBar.HomeAsUp) sb.AppendLine("home (up arrow)");
            Print(sb, top.content);
            foreach (var d in Shown())
                sb.AppendLine(d is ProgressDialog ? "progress " + Q(d.message)
                    : $"dialog {Q(d.title)}{(d.message == null ? "" : " " + Q(d.message))}" + string.Concat(d.buttons.Select(b => $" [{b.text}]")));
            if (Scan != null) sb.AppendLine("scanner open: waiting for a code");
            return sb.ToString().TrimEnd();
        }

        static void Print(StringBuilder sb, View v)
        {
            if (v == null || !IsShown(v)) return;
            if (v is NavigationView nav)
            {
                sb.AppendLine("drawer " + nav.IdName);
                foreach (var i in nav.menu.Items.Where(i => i.Visible)) sb.AppendLine($"  {i.IdName} {Q(i.Title)}");
                return;
            }
            if (Printed(v)) sb.AppendLine(Describe(v));
            if (v is IRows list)
                foreach (var row in RowsOf(list))
                    sb.AppendLine($"  [{row.Key}] " + string.Join(" | ", (row.Value.Background is Graphics.Color c ? new[] { "bg=" + c } : new string[0])
                        .Concat(Inflater.All(row.Value).Where(x => Printed(x) && IsShown(x)).Select(Describe))));
            else if (v is ViewGroup g && !(v is WebView))
                foreach (var child in g.Children) Print(sb, child);
        }

        static bool Printed(View v) => v.IdName != null && (!(v is ViewGroup) || v is WebView || v is IRows || v.Background != null);

        static string Describe(View v)
        {
            var s = v.IdName + " " + v.GetType().Name;
            if (v is TextView t)
            {
                s += " " + Q(t.Text);
                if (t.Text == "" && t.Hint != null) s += " hint=" + Q(t.Hint);
                if (t.Error != null) s += " error=" + Q(t.Error);
            }
            if (v is WebView w) s += " " + Q(Regex.Replace(Regex.Replace(w.Data, "<[^>]*>", " "), @"\s+", " ").Trim());
            if (v is RecyclerView r && r.FirstShown > 0) s += " top=" + r.FirstShown;
            if (v is ImageView img && img.Image != 0) s += " img=" + Inflater.Name("Drawable", img.Image);
            if (v.Background is Graphics.Color c) s += " bg=" + c;
            return v.Enabled ? s : s + " disabled";
        }

        static string Q(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
    }
}
