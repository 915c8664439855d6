// Stand-in for System.Data.OleDb and the Microsoft Jet 4.0 engine, which work on Windows only. It
// holds only the members that CardDatabase calls, and hands the work on to SQLite through
// Microsoft.Data.Sqlite:
// - Open takes the file named by "Data Source" in the connection string and opens it read-write;
//   a missing file, or an empty path, throws, as Jet does. SQLite has no database password:
//   "Jet OLEDB:Database Password" is taken and nothing is checked.
// - Parameters are positional, as in OLE DB: the n-th AddWithValue fills the n-th "?", whatever
//   its name.
// - Jet dialect: [Table.Column] means [Table].[Column], and SELECT @@IDENTITY gives the last
//   autonumber of the connection.
// - Values come back typed by the column's declared type, as Jet gives them: BIT as bool,
//   DATETIME as DateTime, INTEGER as int, TEXT as string, NULL as DBNull.Value.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Sqlite;

        public string ConnectionString { get; set; }

        public void Open()
        {
            DbConnectionStringBuilder settings = new DbConnectionStringBuilder();
            settings.ConnectionString = ConnectionString;
            object path;
            settings.TryGetValue("Data Source", out path);
            string file = (string) path ?? "";
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The database file was not found.", file);
            }

            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = file;
            sqlite.Mode = SqliteOpenMode.ReadWrite;
            Sqlite = new SqliteConnection(sqlite.ToString());
            Sqlite.Open();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Sqlite.BeginTransaction());
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }

    public class OleDbTransaction : IDisposable
    {
        internal OleDbTransaction(SqliteTransaction sqlite)
        {
            this.Sqlite = sqlite;
        }

        internal SqliteTransaction Sqlite { get; private set; }

        public void Commit()
        {
            Sqlite.Commit();
        }

        public void Rollback()
        {
            Sqlite.Rollback();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }

    public class OleDbCommand
    {
        private readonly SqliteCommand command;

        public OleDbCommand(string sql, OleDbConnection connection)
            : this(sql, connection, null)
        {
        }

        public OleDbCommand(string sql, OleDbConnection connection, OleDbTransaction transaction)
        {
            command = connection.Sqlite.CreateCommand();
            command.CommandText = ToSqlite(sql);
            if (transaction != null) command.Transaction = transaction.Sqlite;
            Parameters = new OleDbParameterCollection(command.Parameters);
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(command.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Names the n-th "?" @pn and rewrites the Jet dialect; quoted text is left as it is.
        /// </summary>
        private static string ToSqlite(string sql)
        {
            int n = 0;
            return Regex.Replace(sql, @"'[^']*'|""[^""]*""|\[(\w+)\.(\w+)\]|@@IDENTITY|\?",
                delegate(Match m)
                {
                    if (m.Value == "?") return "@p" + (++n);
                    if (m.Value == "@@IDENTITY") return "last_insert_rowid()";
                    if (m.Groups[1].Success) return "[" + m.Groups[1].Value + "].[" + m.Groups[2].Value + "]";
                    return m.Value;
                });
        }
    }

    public class OleDbParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal OleDbParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// The name is not used: the value goes to the next "?".
        /// </summary>
        public void AddWithValue(string name, object value)
        {
            parameters.AddWithValue("@p" + (parameters.Count + 1), value);
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool HasRows
        {
            get { return reader.HasRows; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object GetValue(int i)
        {
            if (reader.IsDBNull(i)) return DBNull.Value;
            switch (reader.GetDataTypeName(i).ToUpperInvariant())
            {
                case "BIT":
                    return reader.GetBoolean(i);
                case "DATETIME":
                    return reader.GetDateTime(i);
                case "INTEGER":
                    return reader.GetInt32(i);
                default:
                    return reader.GetValue(i);
            }
        }

        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, reader.FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public int GetInt32(int i)
        {
            return reader.GetInt32(i);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
