// Working replacement of Couchbase Lite 1.x (not served here): documents, their saved revisions, views, queries and rows.
using System;
using System.Collections.Generic;

namespace Couchbase.Lite
{
    public class Document
    {
        readonly Database db;
        long? expires;

        internal Document(Database db, string id) { this.db = db; Id = id; }

        public string Id { get; }

        /// <summary>The stored properties with _id and _rev, or null while the document does not exist.</summary>
        public IDictionary<string, object> Properties => db.Read(Id);

        /// <summary>The document is removed once the time has passed; a document not yet saved gets it when saved.</summary>
        public void ExpireAfter(TimeSpan time)
        {
            expires = DateTime.UtcNow.Add(time).Ticks;
            db.SetExpiry(Id, expires.Value);
        }

        public SavedRevision PutProperties(IDictionary<string, object> properties) => new SavedRevision(db.Put(Id, properties, expires));

        public void Delete() => db.Remove(Id);
    }

    public class SavedRevision
    {
        internal SavedRevision(string id) { Id = id; }
        public string Id { get; }
    }

    public class View
    {
        readonly Database db;
        internal MapDelegate Map;
        internal View(Database db) { this.db = db; }

        /// <summary>The map runs at query time, so the version has nothing to invalidate.</summary>
        public void SetMap(MapDelegate map, string version) => Map = map;

        public Query CreateQuery() => new Query(db, this);
    }

    public class Query
    {
        readonly Database db;
        readonly View view;
        internal Query(Database db, View view) { this.db = db; this.view = view; }

        /// <summary>Runs the view's map over the documents stored now.</summary>
        public IEnumerable<QueryRow> Run() => db.Query(view.Map);
    }

    public class QueryRow
    {
        internal QueryRow(object key, object value, string documentId, Document document)
        {
            Key = key; Value = value; DocumentId = documentId; Document = document;
        }
        public object Key { get; }
        public object Value { get; }
        public string DocumentId { get; }
        public Document Document { get; }
    }
}
