// Working replacement of Couchbase Lite 1.x (not served here): a document database kept as one JSON file, with views and transactions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite
{
    public delegate void EmitDelegate(object key, object value);
    public delegate void MapDelegate(IDictionary<string, object> document, EmitDelegate emit);

    class Entry
    {
        public string Rev;
        public long? Expires; // UTC ticks
        public JObject Props;
    }

    public class Database
    {
        // One lock for every open database: a sync thread and the UI thread share the same files.
        static readonly object Gate = new object();
        // Saves per file in this process, so an open sees another open's writes even within one clock tick.
        static readonly Dictionary<string, int> Saves = new Dictionary<string, int>();
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        readonly string file;
        readonly Dictionary<string, View> views = new Dictionary<string, View>();
        Dictionary<string, Entry> docs;
        DateTime loadedStamp;
        int loadedSaves;
        Dictionary<string, Entry> pending; // writes of the running transaction; null marks a delete

        internal Database(string file) { this.file = file; }

        public Document CreateDocument() => new Document(this, Guid.NewGuid().ToString("N"));

        public Document GetDocument(string id) => new Document(this, id);

        public View GetView(string name)
        {
            lock (Gate)
            {
                if (!views.TryGetValue(name, out var view)) views[name] = view = new View(this);
                return view;
            }
        }

        /// <summary>
        /// Holds every write of the body back and applies them together when it returns true; a false
        /// result or an exception drops them. Other threads wait until it ends.
        /// </summary>
        public bool RunInTransaction(Func<bool> body)
        {
            lock (Gate)
            {
                if (pending != null) return body();
                pending = new Dictionary<string, Entry>();
                try
                {
                    if (!body()) return false;
                    var docs = Load();
                    foreach (var p in pending)
                        if (p.Value == null) docs.Remove(p.Key); else docs[p.Key] = p.Value;
                    Save();
                    return true;
                }
                finally { pending = null; }
            }
        }

        /// <summary>Removes the database's file; this object then works on as an empty database.</summary>
        public void Delete()
        {
            lock (Gate)
            {
                if (File.Exists(file)) File.Delete(file);
                docs = new Dictionary<string, Entry>();
                loadedStamp = DateTime.MinValue;
                Counted();
            }
        }

        // Reloads when the file changed under another open of the same database; drops expired documents.
        Dictionary<string, Entry> Load()
        {
            var stamp = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
            Saves.TryGetValue(file, out var saves);
            if (docs == null || stamp != loadedStamp || saves != loadedSaves)
            {
                docs = stamp == DateTime.MinValue ? new Dictionary<string, Entry>()
                    : JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(file), Settings);
                loadedStamp = stamp;
                loadedSaves = saves;
            }
            var now = DateTime.UtcNow.Ticks;
            var expired = docs.Where(d => d.Value.Expires <= now).Select(d => d.Key).ToList();
            if (expired.Count > 0)
            {
                expired.ForEach(id => docs.Remove(id));
                Save();
            }
            return docs;
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, JsonConvert.SerializeObject(docs, Settings));
            loadedStamp = File.GetLastWriteTimeUtc(file);
            Counted();
        }

        void Counted()
        {
            Saves.TryGetValue(file, out var n);
            Saves[file] = loadedSaves = n + 1;
        }

        // The document as this thread sees it: the running transaction's writes first.
        Entry Find(string id, Dictionary<string, Entry> loaded = null)
        {
            if (pending != null && pending.TryGetValue(id, out var p)) return p;
            (loaded ?? Load()).TryGetValue(id, out var e);
            return e;
        }

        void Write(string id, Entry entry)
        {
            if (pending != null) { pending[id] = entry; return; }
            var docs = Load();
            if (entry == null) docs.Remove(id); else docs[id] = entry;
            Save();
        }

        internal IDictionary<string, object> Read(string id)
        {
            lock (Gate) return ToPlain(Find(id), id);
        }

        internal string Put(string id, IDictionary<string, object> props, long? expires)
        {
            lock (Gate)
            {
                var old = Find(id);
                var generation = old == null ? 1 : int.Parse(old.Rev.Split('-')[0]) + 1;
                var json = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(props), Settings);
                json.Remove("_id");
                json.Remove("_rev");
                var entry = new Entry { Rev = generation + "-" + Guid.NewGuid().ToString("N"), Expires = expires ?? old?.Expires, Props = json };
                Write(id, entry);
                return entry.Rev;
            }
        }

        internal void Remove(string id)
        {
            lock (Gate) if (Find(id) != null) Write(id, null);
        }

        internal void SetExpiry(string id, long expires)
        {
            lock (Gate)
            {
                var e = Find(id);
                if (e != null) Write(id, new Entry { Rev = e.Rev, Expires = expires, Props = e.Props });
            }
        }

        /// <summary>Runs the map over every live document and returns the rows sorted by key, then document id.</summary>
        internal List<QueryRow> Query(MapDelegate map)
        {
            var rows = new List<QueryRow>();
            if (map == null) return rows;
            lock (Gate)
            {
                var docs = Load();
                foreach (var id in docs.Keys.Union(pending?.Keys ?? Enumerable.Empty<string>()).ToList())
                {
                    var props = ToPlain(Find(id, docs), id);
                    if (props == null) continue;
                    // As in Couchbase Lite, a map that throws on one document skips that document only.
                    try { map(props, (k, v) => rows.Add(new QueryRow(k, v, id, new Document(this, id)))); }
                    catch (Exception) { }
                }
            }
            return rows.OrderBy(r => r.Key, KeyOrder.Instance).ThenBy(r => r.DocumentId, StringComparer.Ordinal).ToList();
        }

        static IDictionary<string, object> ToPlain(Entry e, string id)
        {
            if (e == null) return null;
            var d = (Dictionary<string, object>)Plain(e.Props);
            d["_id"] = id;
            d["_rev"] = e.Rev;
            return d;
        }

        // JSON as Couchbase Lite hands it back: whole numbers as long, others as double, strings as strings.
        static object Plain(JToken t) =>
            t is JObject o ? (object)o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value))
            : t is JArray a ? a.Select(Plain).ToList()
            : ((JValue)t).Value;

        // Couchbase key collation: null, false, true, numbers, strings, then anything else by its text.
        class KeyOrder : IComparer<object>
        {
            public static readonly KeyOrder Instance = new KeyOrder();
            static int Rank(object k) => k == null ? 0 : k is bool b ? (b ? 2 : 1) : k is string ? 4 : (k is long || k is int || k is double || k is decimal || k is float) ? 3 : 5;
            public int Compare(object x, object y)
            {
                int rx = Rank(x), ry = Rank(y);
                if (rx != ry) return rx.CompareTo(ry);
                if (rx == 3) return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
                return rx < 3 ? 0 : string.Compare(x.ToString(), y.ToString(), StringComparison.InvariantCulture);
            }
        }
    }
}
