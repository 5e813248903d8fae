// Stand-in for Android.Views (views, view groups, inflater, menus, window), Android.Views.InputMethods,
// Android.Graphics (+ .Drawables) and Android.Text as the app uses them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        sealed class Token : Java.Lang.Object, Android.OS.IBinder { }
        static readonly Token token = new Token();

        internal string IdName;
        internal Color? Background;
        public int Id { get; internal set; }
        public Context Context { get; internal set; }
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int PaddingTop { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>
        /// Every view returns one shared token in this stub, whereas Android gives a per-window
        /// token and returns null for a view that is not attached to a window.
        /// </summary>
        public Android.OS.IBinder WindowToken => token;

        public event EventHandler Click;

        public void SetBackgroundColor(Color color) => Background = color;
        /// <summary>
        /// The resource is never loaded in this stub; the background only becomes unknown.
        /// </summary>
        public void SetBackgroundResource(int resid) => Background = null;
        /// <summary>
        /// Only the top and bottom padding are kept in this stub, whereas Android stores all four
        /// sides.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { PaddingTop = top; PaddingBottom = bottom; }

        public bool PerformClick()
        {
            if (!Enabled) return false;
            Click?.Invoke(this, EventArgs.Empty);
            // This returns true even when no Click handler is attached, whereas Android's
            // performClick returns true only if a click listener ran.
            return true;
        }

        public View FindViewById(int id) => Inflater.All(this).FirstOrDefault(v => v.Id == id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new();

        public class LayoutParams : Java.Lang.Object { }

        internal virtual LayoutParams NewParams() => new LayoutParams();

        public void AddView(View child)
        {
            child.Parent = this;
            child.LayoutParameters ??= NewParams();
            Children.Add(child);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Inflater.Inflate(context, "Layout", resource);
            // A root passed with attachToRoot false is ignored in this stub, whereas Android uses
            // it to build the inflated view's layout parameters.
            if (!attachToRoot || root == null) return view;
            root.AddView(view);
            return root;
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIntent(Intent intent);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(string title);
    }

    /// <summary>A menu item read from the app's menu XML.</summary>
    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal string IdName, Title;
        internal bool Visible = true;
        public MenuItem(int id, string idName, string title) { ItemId = id; IdName = idName; Title = title; }
        public int ItemId { get; }
        public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
        public IMenuItem SetIntent(Intent intent) => this;
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetTitle(string title) { Title = title; return this; }
    }

    [Flags]
    public enum GravityFlags { End = 8388613 }

    public enum SoftInput { StateHidden = 2 }

    public enum WindowManagerTypes { SystemAlert = 2003 }

    public class Window : Java.Lang.Object
    {
        public void SetType(WindowManagerTypes type) { }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Done = 6 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// The window token and flags are ignored in this stub, which always reports success.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, int flags) => true;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;
        Color(uint argb) { this.argb = argb; }

        public static Color White => Rgb(255, 255, 255);
        public static Color Argb(int alpha, int red, int green, int blue) => new Color((uint)((alpha << 24) | (red << 16) | (green << 8) | blue));
        public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

        /// <summary>#RRGGBB or #AARRGGBB, as Android reads them; anything else is an unknown colour.</summary>
        public static Color ParseColor(string colorString)
        {
            // Android also accepts colour names such as "red" here, but this stub only accepts the
            // hex forms and throws for a name.
            if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out var v))
                return new Color(colorString.Length == 7 ? v | 0xff000000 : v);
            throw new ArgumentException("Unknown color");
        }

        public override string ToString() => "#" + argb.ToString("x8");
    }

    public enum TypefaceStyle { Normal = 0 }

    public class Typeface : Java.Lang.Object
    {
        /// <summary>Reads the font file from the app's Assets; a missing file fails as on a phone.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            if (!File.Exists(mgr.PathOf(path))) throw new FileNotFoundException("Font asset not found " + path);
            return new Typeface();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}
