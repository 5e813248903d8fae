// Stand-in for the Android Support libraries (v4, v7 AppCompat and RecyclerView, Design) and for
// Calligraphy, as the app uses them.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.Views;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; } = new ActionBar();
        /// <summary>
        /// The toolbar is ignored in this stub, whereas Android installs it as the activity's
        /// action bar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { }
        public virtual Java.Lang.Object OnRetainCustomNonConfigurationInstance() => null;
    }

    public class ActionBar : Java.Lang.Object
    {
        internal bool HomeAsUp;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
    }

    public class AlertDialog : Android.App.Dialog
    {
        AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            /// <summary>
            /// The theme id is dropped in this stub, unlike Android, which applies that theme to
            /// the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }
            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetMessage(string message) { dialog.message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, handler, -1);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, handler, -2);
            /// <summary>
            /// Every call returns the same dialog object in this stub, whereas Android's builder
            /// makes a new dialog each time Create is called.
            /// </summary>
            public AlertDialog Create() => dialog;

            Builder Add(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                dialog.buttons.Add((text, handler, which));
                return this;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup { }
    public class AppCompatImageButton : Android.Widget.ImageButton { }

    /// <summary>Rows bound from the adapter when the screen is drawn; holders are kept and rebound.</summary>
    public class RecyclerView : ViewGroup, IRows
    {
        Adapter adapter;
        LayoutManager layout;
        readonly List<ViewHolder> holders = new();
        bool dirty;

        internal int FirstShown => layout?.top ?? 0;

        public void SetLayoutManager(LayoutManager layout) => this.layout = layout;

        public void SetAdapter(Adapter adapter)
        {
            this.adapter = adapter;
            holders.Clear();
            if (adapter != null) adapter.changed += () => dirty = true;
            dirty = true;
        }

        Dictionary<string, View> IRows.Rows()
        {
            if (dirty && adapter != null)
            {
                int n = adapter.ItemCount;
                if (holders.Count > n) holders.RemoveRange(n, holders.Count - n);
                // Every item is created and bound here, whereas Android's RecyclerView binds only
                // the rows that fit on screen and recycles the holders as the list scrolls.
                for (int i = 0; i < n; i++)
                {
                    if (i == holders.Count) holders.Add(adapter.OnCreateViewHolder(this, 0));
                    holders[i].AdapterPosition = i;
                    holders[i].ItemView.Parent = this;
                    adapter.OnBindViewHolder(holders[i], i);
                }
                dirty = false;
            }
            var rows = new Dictionary<string, View>();
            for (int i = 0; i < holders.Count; i++) rows[$"{i}"] = holders[i].ItemView;
            return rows;
        }

        string IRows.Tap(string key, View row) => Device.Click(row);

        public abstract class Adapter : Java.Lang.Object
        {
            internal Action changed;
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public void NotifyDataSetChanged() => changed?.Invoke();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal int top;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// The pixel offset is ignored in this stub; only the position is kept, as the first shown
        /// row, while Android also places that row by the offset.
        /// </summary>
        public void ScrollToPositionWithOffset(int position, int offset) => top = position;
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }
    }
}

namespace Android.Support.V4.View
{
    public static class GravityCompat
    {
        public const int End = 8388613;
    }

    public class MenuItemCompat
    {
        public interface IOnActionExpandListener
        {
            bool OnMenuItemActionCollapse(IMenuItem item);
            bool OnMenuItemActionExpand(IMenuItem item);
        }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>The first child is the content; the others are drawers, shown only while open.</summary>
    public class DrawerLayout : ViewGroup
    {
        internal bool IsOpen;
        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

        /// <summary>
        /// The gravity is ignored in this stub, which always reports the second child as the opened
        /// drawer, whereas Android opens the drawer whose layout gravity matches.
        /// </summary>
        public void OpenDrawer(int gravity)
        {
            IsOpen = true;
            DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(Children.Count > 1 ? Children[1] : null));
        }

        public void CloseDrawers() => IsOpen = false;

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(Android.Views.View drawerView) { DrawerView = drawerView; }
            public Android.Views.View DrawerView { get; }
        }
    }
}

namespace Android.Support.Design.Internal
{
    /// <summary>The items of a menu XML file (groups flattened), in order.</summary>
    public class NavigationMenu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new();
        public IMenuItem FindItem(int id) => Items.Find(i => i.ItemId == id);
    }
}

namespace Android.Support.Design.Widget
{
    public class NavigationView : ViewGroup
    {
        internal Android.Support.Design.Internal.NavigationMenu menu = new();
        public IMenu Menu => menu;
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        internal void Select(IMenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(item));

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem menuItem) { MenuItem = menuItem; }
            public IMenuItem MenuItem { get; }
            public bool Handled { get; set; } = true;
        }
    }
}

namespace Calligraphy
{
    /// <summary>Holds the default font path; the fonts themselves do not matter on this device.</summary>
    public class CalligraphyConfig
    {
        internal string FontPath;
        /// <summary>
        /// This does nothing in this stub, whereas Calligraphy makes the given config the default
        /// for the app.
        /// </summary>
        public static void InitDefault(CalligraphyConfig config) { }

        public class Builder
        {
            readonly CalligraphyConfig config = new CalligraphyConfig();
            public Builder SetDefaultFontPath(string path) { config.FontPath = path; return this; }
            /// <summary>
            /// The attribute id is ignored here, unlike Calligraphy, which reads font paths from
            /// that attribute.
            /// </summary>
            public Builder SetFontAttrId(int attrId) => this;
            public CalligraphyConfig Build() => config;
        }
    }
}
