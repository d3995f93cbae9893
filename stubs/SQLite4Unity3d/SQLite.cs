// Stand-in for the SQLite4Unity3d plug-in (sqlite-net): only the attributes, flags and
// SQLiteConnection members the project calls; the work is handed on to Microsoft.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SQLite4Unity3d {
    [AttributeUsage(AttributeTargets.Property)] public class PrimaryKeyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class AutoIncrementAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class UniqueAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute {
        public int Value { get; private set; }

        public MaxLengthAttribute(int length) {
            this.Value = length;
        }
    }

    public enum CreateFlags { None = 0 }

    [Flags]
    public enum SQLiteOpenFlags {
        ReadWrite = 2,
        Create = 4
    }

    public class SQLiteException : Exception {
        public SQLiteException(string message, Exception inner) : base(message, inner) { }
    }

    public class SQLiteConnection {
        readonly SqliteConnection connection;
        readonly object sync = new object();

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags) {
            var builder = new SqliteConnectionStringBuilder();
            builder.DataSource = databasePath;
            builder.Pooling = false; // so Close() really releases the file
            builder.Mode = (openFlags & SQLiteOpenFlags.Create) != 0
                ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite;
            this.connection = new SqliteConnection(builder.ToString());
            this.Run(() => { this.connection.Open(); return 0; });
        }

        public int CreateTable<T>(CreateFlags createFlags) {
            string table = typeof(T).Name;
            PropertyInfo[] columns = Columns(typeof(T));
            return this.Run(() => {
                var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SqliteCommand cmd = this.Command("pragma table_info(\"" + table + "\")"))
                using (SqliteDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        existing.Add(reader.GetString(1));
                    }
                }
                if (existing.Count == 0) {
                    string decls = string.Join(", ", columns.Select(p => Declaration(p)));
                    this.Execute("create table if not exists \"" + table + "\" (" + decls + ")");
                } else {
                    foreach (PropertyInfo p in columns.Where(c => !existing.Contains(c.Name))) {
                        this.Execute("alter table \"" + table + "\" add column " + Declaration(p));
                    }
                }
                foreach (PropertyInfo p in columns.Where(c => Has<UniqueAttribute>(c))) {
                    this.Execute("create unique index if not exists \"" + table + "_" + p.Name
                        + "\" on \"" + table + "\"(\"" + p.Name + "\")");
                }
                return 0;
            });
        }

        public TableQuery<T> Table<T>() where T : new() {
            return new TableQuery<T>(this);
        }

        public int Insert(object obj) {
            // A null obj throws NullReferenceException here. The Insert of sqlite-net returns 0
            // for null instead.
            Type type = obj.GetType();
            PropertyInfo[] columns = Columns(type).Where(p => !Has<AutoIncrementAttribute>(p)).ToArray();
            PropertyInfo autoKey = Columns(type).FirstOrDefault(p => Has<AutoIncrementAttribute>(p));
            string sql = "insert into \"" + type.Name + "\" (" + string.Join(", ", columns.Select(p => "\"" + p.Name + "\""))
                    + ") values (" + string.Join(", ", columns.Select((p, i) => "$p" + i)) + ")";
            return this.Run(() => {
                int count = this.Execute(sql, columns.Select(p => p.GetValue(obj)).ToArray());
                if (autoKey != null) {
                    long rowid;
                    using (SqliteCommand cmd = this.Command("select last_insert_rowid()")) {
                        rowid = (long)cmd.ExecuteScalar();
                    }
                    autoKey.SetValue(obj, Convert.ChangeType(rowid, autoKey.PropertyType));
                }
                return count;
            });
        }

        public int Update(object obj) {
            Type type = obj.GetType();
            // If the type has no [PrimaryKey] property, First throws InvalidOperationException
            // here, where sqlite-net throws NotSupportedException. A null obj also throws here,
            // while sqlite-net returns 0 for it.
            PropertyInfo key = Columns(type).First(p => Has<PrimaryKeyAttribute>(p));
            PropertyInfo[] columns = Columns(type).Where(p => p != key).ToArray();
            string sql = "update \"" + type.Name + "\" set "
                + string.Join(", ", columns.Select((p, i) => "\"" + p.Name + "\" = $p" + i))
                + " where \"" + key.Name + "\" = $p" + columns.Length;
            object[] values = columns.Select(p => p.GetValue(obj)).Concat(new[] { key.GetValue(obj) }).ToArray();
            return this.Run(() => this.Execute(sql, values));
        }

        public void Close() {
            this.Run(() => { this.connection.Close(); return 0; });
        }

        internal List<T> Query<T>() where T : new() {
            PropertyInfo[] columns = Columns(typeof(T));
            return this.Run(() => {
                var rows = new List<T>();
                using (SqliteCommand cmd = this.Command("select * from \"" + typeof(T).Name + "\""))
                using (SqliteDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        var row = new T();
                        for (int i = 0; i < reader.FieldCount; i++) {
                            PropertyInfo p = columns.FirstOrDefault(
                                c => string.Equals(c.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                            if (p != null && !reader.IsDBNull(i)) {
                                p.SetValue(row, FromDb(reader.GetValue(i), p.PropertyType));
                            }
                        }
                        rows.Add(row);
                    }
                }
                return rows;
            });
        }

        // Serialises every operation and reports SQLite errors as SQLiteException, like sqlite-net.
        R Run<R>(Func<R> action) {
            lock (this.sync) {
                try {
                    return action();
                } catch (SqliteException e) {
                    throw new SQLiteException(e.Message, e);
                }
            }
        }

        SqliteCommand Command(string sql) {
            SqliteCommand cmd = this.connection.CreateCommand();
            cmd.CommandText = sql;
            return cmd;
        }

        int Execute(string sql, params object[] values) {
            using (SqliteCommand cmd = this.Command(sql)) {
                for (int i = 0; i < values.Length; i++) {
                    cmd.Parameters.AddWithValue("$p" + i, ToDb(values[i]));
                }
                return cmd.ExecuteNonQuery();
            }
        }

        static PropertyInfo[] Columns(Type type) {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .ToArray();
        }

        static bool Has<A>(PropertyInfo p) where A : Attribute {
            return p.GetCustomAttribute<A>() != null;
        }

        static string Declaration(PropertyInfo p) {
            string decl = "\"" + p.Name + "\" " + SqlType(p);
            if (Has<PrimaryKeyAttribute>(p)) {
                decl += " primary key";
            }
            if (Has<AutoIncrementAttribute>(p)) {
                decl += " autoincrement";
            }
            if (Has<NotNullAttribute>(p)) {
                decl += " not null";
            }
            return decl;
        }

        static string SqlType(PropertyInfo p) {
            Type t = p.PropertyType;
            if (t == typeof(int) || t == typeof(bool)) {
                return "integer";
            }
            if (t == typeof(long) || t == typeof(DateTime)) {
                return "bigint"; // DateTime is stored as ticks
            }
            if (t == typeof(string)) {
                MaxLengthAttribute max = p.GetCustomAttribute<MaxLengthAttribute>();
                return max != null ? "varchar(" + max.Value + ")" : "varchar";
            }
            // Only int, bool, long, DateTime and string map to a column type. sqlite-net also maps
            // types such as float, double, byte[] and enums, so a property of any of those makes
            // CreateTable throw here.
            throw new NotSupportedException("Don't know about " + t);
        }

        static object ToDb(object value) {
            if (value == null) {
                return DBNull.Value;
            }
            if (value is bool) {
                return (bool)value ? 1L : 0L;
            }
            if (value is DateTime) {
                return ((DateTime)value).Ticks;
            }
            return value;
        }

        static object FromDb(object value, Type type) {
            if (type == typeof(bool)) {
                return Convert.ToInt64(value) != 0;
            }
            if (type == typeof(DateTime)) {
                return new DateTime(Convert.ToInt64(value));
            }
            if (type == typeof(string)) {
                return Convert.ToString(value);
            }
            return Convert.ChangeType(value, type);
        }
    }

    // Runs "select *" each time it is enumerated; LINQ filtering then happens in memory.
    public class TableQuery<T> : IEnumerable<T> where T : new() {
        readonly SQLiteConnection connection;

        public TableQuery(SQLiteConnection connection) {
            this.connection = connection;
        }

        public IEnumerator<T> GetEnumerator() {
            return this.connection.Query<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }
}
