// Stands in for the Windows Phone SDK's LINQ to SQL (System.Data.Linq) and its local database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
using System.Data.Linq.Mapping;

namespace System.Data.Linq.Mapping
{
    public enum AutoSync
    {
        Default, Always, Never, OnInsert, OnUpdate
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        /// <summary>
        /// Only IsDbGenerated changes anything in this stub; LINQ to SQL also uses IsPrimaryKey,
        /// DbType, CanBeNull and AutoSync for the schema, for keys and for reading values back, and
        /// none of these affect this stub.
        /// </summary>
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public string DbType { get; set; }

        private bool _canBeNull = true;
        public bool CanBeNull
        {
            get { return _canBeNull; }
            set { _canBeNull = value; }
        }

        public AutoSync AutoSync { get; set; }
    }
}

namespace Microsoft.Phone.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IndexAttribute : Attribute
    {
        public string Columns { get; set; }
    }
}

namespace System.Data.Linq
{
    /// <summary>
    /// The database is an XML file in isolated storage: Table, then Row, then one element per
    /// non-null column.
    /// </summary>
    public class DataContext : IDisposable
    {
        private readonly string _fileName;
        private readonly List<ITable> _tables = new List<ITable>();

        public DataContext(string connectionString)
        {
            // "Data Source=isostore:/appDB.sdf" names appDB.sdf in isolated storage.
            _fileName = connectionString.Substring(connectionString.IndexOf('=') + 1).Trim().Replace("isostore:", "").TrimStart('/');
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    ITable table = (ITable)Activator.CreateInstance(field.FieldType, true);
                    field.SetValue(this, table);
                    _tables.Add(table);
                }
            }
            // Every table is read into memory once, here; LINQ to SQL instead queries the database
            // file each time a query runs, so rows written by another DataContext later are not
            // seen by this one.
            if (DatabaseExists())
            {
                XElement db;
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream stream = store.OpenFile(_fileName, FileMode.Open, FileAccess.Read))
                {
                    db = XElement.Load(stream);
                }
                foreach (ITable table in _tables)
                {
                    table.Load(db.Elements("Table").Where(e => (string)e.Attribute("Name") == table.Name).SelectMany(e => e.Elements("Row")));
                }
            }
        }

        public bool DatabaseExists()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(_fileName);
            }
        }

        public void CreateDatabase()
        {
            Write(new XElement("Database"));
        }

        /// <summary>
        /// Rewrites the whole file from every loaded row, so an edit to any queried object is saved
        /// even though, unlike LINQ to SQL, nothing tracks changes.
        /// </summary>
        public void SubmitChanges()
        {
            foreach (ITable table in _tables)
            {
                table.Flush();
            }
            Write(new XElement("Database", _tables.Select(t => t.Save())));
        }

        public void Dispose()
        {
            // Nothing stays open.
        }

        private void Write(XElement db)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.CreateFile(_fileName))
            {
                db.Save(stream);
            }
        }
    }

    internal interface ITable
    {
        string Name { get; }
        void Load(IEnumerable<XElement> rows);
        void Flush();
        XElement Save();
    }

    /// <summary>
    /// LINQ to Objects over the loaded rows, which are the objects queries return.
    /// </summary>
    public sealed class Table<T> : IQueryable<T>, ITable where T : class
    {
        private static readonly PropertyInfo[] _columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();
        private static readonly string _name = typeof(T).Name;
        private readonly List<T> _rows = new List<T>();
        private readonly List<T> _pending = new List<T>();
        /// <summary>
        /// Because queries run as LINQ to Objects, any .NET method works inside them, where LINQ to
        /// SQL throws NotSupportedException for a call it cannot turn into SQL.
        /// </summary>
        private readonly IQueryable<T> _query;

        internal Table()
        {
            _query = _rows.AsQueryable();
        }

        string ITable.Name
        {
            get { return _name; }
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return _query.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return _query.Provider; }
        }

        /// <summary>
        /// A null entity is queued without complaint, unlike LINQ to SQL, which throws
        /// ArgumentNullException here.
        /// </summary>
        public void InsertOnSubmit(T entity)
        {
            _pending.Add(entity);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _query.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ITable.Load(IEnumerable<XElement> rows)
        {
            foreach (XElement row in rows)
            {
                T entity = (T)Activator.CreateInstance(typeof(T));
                foreach (PropertyInfo p in _columns)
                {
                    XElement e = row.Element(p.Name);
                    if (e != null)
                    {
                        p.SetValue(entity, ReadValue(e, p.PropertyType));
                    }
                }
                _rows.Add(entity);
            }
        }

        void ITable.Flush()
        {
            // Generated keys continue from the table's highest value.
            foreach (T entity in _pending)
            {
                foreach (PropertyInfo p in _columns.Where(c => c.GetCustomAttribute<ColumnAttribute>().IsDbGenerated))
                {
                    p.SetValue(entity, _rows.Select(r => (int)p.GetValue(r)).DefaultIfEmpty(0).Max() + 1);
                }
                _rows.Add(entity);
            }
            _pending.Clear();
        }

        XElement ITable.Save()
        {
            return new XElement("Table", new XAttribute("Name", _name),
                _rows.Select(r => new XElement("Row",
                    _columns.Where(p => p.GetValue(r) != null).Select(p => new XElement(p.Name, p.GetValue(r))))));
        }

        private static object ReadValue(XElement e, Type type)
        {
            // XElement writes DateTime in round-trip form (all ticks and Kind).
            return type == typeof(DateTime) ? (DateTime)e : Convert.ChangeType(e.Value, type, CultureInfo.InvariantCulture);
        }
    }
}
