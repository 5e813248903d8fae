// Stand-in for Android.Widget and Android.Webkit: text views, buttons, images, layouts, the expandable
// list with its adapter, and Filter, as the app uses them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Host;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        internal string Hint;

        /// <summary>Setting the text, by code or by typing, tells the text watchers, as on Android.</summary>
        public string Text
        {
            get => text;
            set { text = value ?? ""; TextChanged?.Invoke(this, new TextChangedEventArgs(text)); }
        }

        public string Error { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetError(string error, Android.Graphics.Drawables.Drawable icon) => Error = error;
        /// <summary>
        /// The colour and typeface are discarded in this stub, so text styling has no effect.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }

        internal void OnEditorAction(ImeAction action) => EditorAction?.Invoke(this, new EditorActionEventArgs(action));

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId) { ActionId = actionId; }
            public ImeAction ActionId { get; }
            public bool Handled { get; set; } = true;
        }
    }

    public class EditText : TextView
    {
        /// <summary>
        /// The cursor position is ignored in this stub.
        /// </summary>
        public void SetSelection(int index) { }
    }

    public class Button : TextView { }

    public class ImageView : View
    {
        internal int Image;
        public void SetImageResource(int resId) => Image = resId;
    }

    public class ImageButton : ImageView { }
    public class LinearLayout : ViewGroup { }
    public class FrameLayout : ViewGroup { }
    public class ScrollView : FrameLayout { }

    public enum LayoutRules { LeftOf = 0 }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            /// <summary>
            /// Rules are ignored in this stub, so relative placement is never applied.
            /// </summary>
            public void AddRule(LayoutRules verb, int subject) { }
        }

        internal override ViewGroup.LayoutParams NewParams() => new LayoutParams();
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        internal Action Changed;
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract int GetChildrenCount(int groupPosition);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>
    /// Groups and the children of expanded groups, laid out from the adapter when the screen is drawn;
    /// a row keeps its view for the adapter to reuse. Rows are named "g" (group) and "g.c" (child).
    /// </summary>
    public class ExpandableListView : ViewGroup, IRows
    {
        IExpandableListAdapter adapter;
        readonly HashSet<int> expanded = new();
        Dictionary<string, View> rows = new();
        bool dirty;

        public event EventHandler<GroupExpandEventArgs> GroupExpand;
        public event EventHandler<ChildClickEventArgs> ChildClick;

        public void SetAdapter(IExpandableListAdapter a)
        {
            adapter = a;
            expanded.Clear();
            rows.Clear();
            // Only a BaseExpandableListAdapter can mark the list for rebuilding in this stub,
            // whereas Android registers a data-set observer with any adapter.
            if (a is BaseExpandableListAdapter b) b.Changed += () => dirty = true;
            dirty = true;
        }

        public bool ExpandGroup(int groupPosition)
        {
            if (!expanded.Add(groupPosition)) return false;
            dirty = true;
            GroupExpand?.Invoke(this, new GroupExpandEventArgs(groupPosition));
            return true;
        }

        public bool CollapseGroup(int groupPosition)
        {
            bool removed = expanded.Remove(groupPosition);
            dirty |= removed;
            return removed;
        }
        /// <summary>
        /// This does nothing in this stub, whereas Android scrolls the list to that position.
        /// </summary>
        public void SetSelection(int position) { }

        Dictionary<string, View> IRows.Rows()
        {
            if (!dirty || adapter == null) return rows;
            var old = rows;
            rows = new Dictionary<string, View>();
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                bool open = expanded.Contains(g);
                Put($"{g}", adapter.GetGroupView(g, open, old.GetValueOrDefault($"{g}"), this));
                int n = open ? adapter.GetChildrenCount(g) : 0;
                for (int c = 0; c < n; c++)
                    Put($"{g}.{c}", adapter.GetChildView(g, c, c == n - 1, old.GetValueOrDefault($"{g}.{c}"), this));
            }
            dirty = false;
            return rows;
        }

        void Put(string key, View row) { row.Parent = this; rows[key] = row; }

        string IRows.Tap(string key, View row)
        {
            var p = key.Split('.');
            int g = int.Parse(p[0]);
            if (p.Length == 2) ChildClick?.Invoke(this, new ChildClickEventArgs(g, int.Parse(p[1])));
            else if (!ExpandGroup(g)) CollapseGroup(g);
            return "";
        }

        public class GroupExpandEventArgs : EventArgs
        {
            public GroupExpandEventArgs(int groupPosition) { GroupPosition = groupPosition; }
            public int GroupPosition { get; }
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(int groupPosition, int childPosition) { GroupPosition = groupPosition; ChildPosition = childPosition; }
            public int GroupPosition { get; }
            public int ChildPosition { get; }
            public bool Handled { get; set; } = true;
        }
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    /// <summary>
    /// Filtering runs on one worker thread, requests in order; the results are published on the UI thread.
    /// </summary>
    public abstract class Filter : Java.Lang.Object
    {
        Task last = Task.CompletedTask;

        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        public void InvokeFilter(string constraint)
        {
            var text = constraint == null ? null : new Java.Lang.JavaString(constraint);
            Device.Busy(1);
            lock (this)
                last = last.ContinueWith(_ =>
                {
                    try
                    {
                        var results = PerformFiltering(text);
                        Device.Post(() => PublishResults(text, results));
                    }
                    catch (Exception e) { Device.Crash(e); }
                    finally { Device.Busy(-1); }
                });
        }

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }
            public int Count { get; set; }
        }
    }
}

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        internal string Data = "";
        /// <summary>
        /// The mime type and encoding are ignored and nothing is rendered in this stub; the data is
        /// only stored.
        /// </summary>
        public void LoadData(string data, string mimeType, string encoding) => Data = data ?? "";
    }
}
