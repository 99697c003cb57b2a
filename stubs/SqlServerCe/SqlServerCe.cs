// Stand-in for System.Data.SqlServerCe (SQL Server Compact, whose engine runs only on Windows):
// the members the project calls, handing on to Mono.Data.Sqlite. A database here is an SQLite
// file with the tables the code reads.
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class Sql
    {
        /// <summary>
        /// SQL Server Compact quotes a name in brackets and writes a "]" inside it as "]]";
        /// SQLite has no such escape, so each bracketed name becomes a double-quoted one.
        /// </summary>
        public static string Translate(string sql)
        {
            if (sql == null)
                return null;
            var result = new System.Text.StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int end = sql.IndexOf('\'', i + 1);
                    end = end < 0 ? sql.Length - 1 : end;
                    result.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '[')
                {
                    result.Append('"');
                    for (i++; i < sql.Length; i++)
                    {
                        // A "]]" pair stands for one ']' inside the name, as in SQL Server
                        // Compact: i steps past the first of the pair and the second is copied. A
                        // lone ']' ends the name, and a name left open runs to the end of the
                        // text.
                        if (sql[i] == ']' && (i + 1 >= sql.Length || sql[i + 1] != ']'))
                            break;
                        if (sql[i] == ']')
                            i++;
                        result.Append(sql[i] == '"' ? "\"\"" : sql[i].ToString());
                    }
                    result.Append('"');
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        public SqlCeConnection(string connectionString)
        {
            Connection = new SqliteConnection(connectionString);
        }

        public ConnectionState State
        {
            get { return Connection.State; }
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand command;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            command = new SqliteCommand(Sql.Translate(commandText), connection.Connection);
        }

        public string CommandText
        {
            get { return command.CommandText; }
            // Unlike SqlCeCommand, whose CommandText reads back as it was set, this stub stores
            // and returns the translated text, so "[a]]b]" reads back as "\"a]b\"".
            set { command.CommandText = Sql.Translate(value); }
        }

        public SqlCeParameterCollection Parameters
        {
            get { return new SqlCeParameterCollection(command.Parameters); }
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(command.ExecuteReader());
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public void AddWithValue(string parameterName, object value)
        {
            parameters.AddWithValue(parameterName, value);
        }
    }

    public class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public string GetString(int ordinal)
        {
            return reader.GetString(ordinal);
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    public class SqlCeDataAdapter
    {
        private readonly SqliteDataAdapter adapter;

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
        {
            adapter = new SqliteDataAdapter(Sql.Translate(selectCommandText), connection.Connection);
        }

        public int Fill(DataSet dataSet)
        {
            return adapter.Fill(dataSet);
        }
    }
}
