// Stand-in for SQLite4Unity3d (the engine-side sqlite-net names the master data code uses): the connection opens
// a real SQLite file through the served sqlite-net-pcl package; Table<T>() reads the rows of T's [Table] into
// new T objects, matching columns to properties by their [Column] name (else the property name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Sqlite = SQLite;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4,
        NoMutex = 0x8000, FullMutex = 0x10000,
        SharedCache = 0x20000, PrivateCache = 0x40000,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }

        public TableAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; set; }

        public ColumnAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    public class SQLiteConnection : IDisposable
    {
        private readonly Sqlite.SQLiteConnection connection;

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
        {
            connection = new Sqlite.SQLiteConnection(databasePath, (Sqlite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks);
        }

        public string DatabasePath { get { return connection.DatabasePath; } }

        public TableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>(this);
        }

        internal List<T> ReadRows<T>() where T : new()
        {
            Type type = typeof(T);
            TableAttribute table = type.GetCustomAttribute<TableAttribute>(true);
            string tableName = table != null ? table.Name : type.Name;
            var properties = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                if (!property.CanWrite) {
                    continue;
                }
                ColumnAttribute column = property.GetCustomAttribute<ColumnAttribute>(true);
                properties[column != null ? column.Name : property.Name] = property;
            }

            var rows = new List<T>();
            var statement = Sqlite.SQLite3.Prepare2(connection.Handle, "select * from \"" + tableName.Replace("\"", "\"\"") + "\"");
            try {
                int count = Sqlite.SQLite3.ColumnCount(statement);
                var targets = new PropertyInfo[count];
                for (int i = 0; i < count; i++) {
                    properties.TryGetValue(Sqlite.SQLite3.ColumnName16(statement, i), out targets[i]);
                }
                Sqlite.SQLite3.Result result;
                while ((result = Sqlite.SQLite3.Step(statement)) == Sqlite.SQLite3.Result.Row) {
                    T row = new T();
                    for (int i = 0; i < count; i++) {
                        if (targets[i] != null) {
                            targets[i].SetValue(row, ReadColumn(statement, i, targets[i].PropertyType));
                        }
                    }
                    rows.Add(row);
                }
                if (result != Sqlite.SQLite3.Result.Done) {
                    throw Sqlite.SQLiteException.New(result, Sqlite.SQLite3.GetErrmsg(connection.Handle));
                }
            }
            finally {
                Sqlite.SQLite3.Finalize(statement);
            }
            return rows;
        }

        private static object ReadColumn(SQLitePCL.sqlite3_stmt statement, int index, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (Sqlite.SQLite3.ColumnType(statement, index) == Sqlite.SQLite3.ColType.Null) {
                return target.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            }
            if (target == typeof(string)) {
                return Sqlite.SQLite3.ColumnString(statement, index);
            }
            if (target == typeof(bool)) {
                return Sqlite.SQLite3.ColumnInt64(statement, index) != 0;
            }
            if (target == typeof(float) || target == typeof(double) || target == typeof(decimal)) {
                return Convert.ChangeType(Sqlite.SQLite3.ColumnDouble(statement, index), target);
            }
            if (target == typeof(byte[])) {
                return Sqlite.SQLite3.ColumnByteArray(statement, index);
            }
            if (target.IsEnum) {
                return Enum.ToObject(target, Sqlite.SQLite3.ColumnInt64(statement, index));
            }
            // Any other type goes through Convert.ChangeType on the column's 64-bit integer, so a
            // DateTime, TimeSpan or Guid property throws an InvalidCastException here. sqlite-net
            // reads such columns from ticks or text. The storeDateTimeAsTicks flag reaches the
            // underlying connection but is never consulted on this read path.
            return Convert.ChangeType(Sqlite.SQLite3.ColumnInt64(statement, index), target);
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class TableQuery<T> : IEnumerable<T> where T : new()
    {
        private readonly SQLiteConnection connection;

        public TableQuery(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public SQLiteConnection Connection { get { return connection; } }

        /// <summary>Counts the rows by reading them.</summary>
        public int Count()
        {
            return connection.ReadRows<T>().Count;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return connection.ReadRows<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
