// Stand-in for the OLE DB provider (System.Data.OleDb) and the Oracle database behind it.
// OLE DB works on Windows only and Mono's own throws NotImplementedException, so this assembly
// keeps the names the connectors use and hands every call on to System.Data.Odbc:
// Data Source -> DSN, User Id -> UID, Password -> PWD; Provider is kept for the Provider property.
// Parameters bind by position as in OLE DB: ? markers pass through, and OraOLEDB-style :name
// markers outside quotes become ?. Oracle's SYSTIMESTAMP outside quotes becomes MariaDB's
// CURRENT_TIMESTAMP(6). Only the members the project's connectors call are here.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Text;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly OdbcConnection Inner = new OdbcConnection();
        private string connectionString = "";

        public OleDbConnection() { }

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public string Provider { get; private set; } = "";

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = connectionString };
                DbConnectionStringBuilder odbc = new DbConnectionStringBuilder();
                Provider = "";
                foreach (string key in given.Keys)
                {
                    string setting = Convert.ToString(given[key]);
                    switch (key.ToLowerInvariant())
                    {
                        case "provider": Provider = setting; break;
                        case "data source": odbc["DSN"] = setting; break;
                        case "user id": odbc["UID"] = setting; break;
                        case "password": odbc["PWD"] = setting; break;
                        default: odbc[key] = setting; break;
                    }
                }
                Inner.ConnectionString = odbc.ConnectionString;
            }
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open() { Inner.Open(); }

        public void Close() { Inner.Close(); }

        public void Dispose() { Inner.Dispose(); }

        public OleDbTransaction BeginTransaction() { return new OleDbTransaction(Inner.BeginTransaction()); }

        public OleDbCommand CreateCommand() { return new OleDbCommand("", this); }

        public DataTable GetSchema(string collectionName) { return Inner.GetSchema(collectionName); }

        /// <summary>
        /// Only the Tables rowset is known. Its first columns (catalog, schema, name, type) stand
        /// where OLE DB puts them, and a non-null restriction keeps the rows whose column equals it.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables)
            {
                throw new NotSupportedException("Only OleDbSchemaGuid.Tables is supported.");
            }
            DataTable tables = Inner.GetSchema("Tables");
            for (int i = tables.Rows.Count - 1; i >= 0; i--)
            {
                for (int r = 0; restrictions != null && r < restrictions.Length; r++)
                {
                    if (restrictions[r] != null && !Equals(Convert.ToString(tables.Rows[i][r]), Convert.ToString(restrictions[r])))
                    {
                        tables.Rows.RemoveAt(i);
                        break;
                    }
                }
            }
            return tables;
        }
    }

    public sealed class OleDbTransaction
    {
        internal readonly OdbcTransaction Inner;

        internal OleDbTransaction(OdbcTransaction inner) { Inner = inner; }

        public void Commit() { Inner.Commit(); }

        public void Rollback() { Inner.Rollback(); }
    }

    public sealed class OleDbCommand
    {
        public OleDbCommand(string commandText) { CommandText = commandText; }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbConnection Connection { get; set; }

        public OleDbTransaction Transaction { get; set; }

        public int ExecuteNonQuery()
        {
            using (OdbcCommand command = ToOdbc())
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds the ODBC command this one stands for. A stored procedure becomes the ODBC call
        /// escape with one marker a parameter, since ODBC takes no bare procedure name.
        /// </summary>
        internal OdbcCommand ToOdbc()
        {
            string text = CommandType == CommandType.StoredProcedure
                ? "{call " + CommandText + "(" + string.Join(",", Enumerable.Repeat("?", Parameters.Count)) + ")}"
                : PositionalMarkers(CommandText);
            OdbcCommand command = new OdbcCommand(text, Connection == null ? null : Connection.Inner);
            if (Transaction != null)
            {
                command.Transaction = Transaction.Inner;
            }
            foreach (OleDbParameter parameter in Parameters)
            {
                command.Parameters.Add(new OdbcParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
            }
            return command;
        }

        /// <summary>
        /// Turns each :name marker outside quoted text into ? and each SYSTIMESTAMP word there into
        /// CURRENT_TIMESTAMP(6), leaving everything else as it is.
        /// </summary>
        private static string PositionalMarkers(string sql)
        {
            StringBuilder result = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    if (c == quote) { quote = '\0'; }
                }
                else if (c == '\'' || c == '"' || c == '`')
                {
                    quote = c;
                }
                else if (c == ':' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_'))
                {
                    while (i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || sql[i + 1] == '_')) { i++; }
                    result.Append('?');
                    continue;
                }
                else if (char.IsLetterOrDigit(c) || c == '_')
                {
                    int start = i;
                    while (i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || sql[i + 1] == '_')) { i++; }
                    string word = sql.Substring(start, i - start + 1);
                    result.Append(word.Equals("SYSTIMESTAMP", StringComparison.OrdinalIgnoreCase) ? "CURRENT_TIMESTAMP(6)" : word);
                    continue;
                }
                result.Append(c);
            }
            return result.ToString();
        }
    }

    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : List<OleDbParameter>
    {
        public new OleDbParameter Add(OleDbParameter parameter)
        {
            base.Add(parameter);
            return parameter;
        }

        public OleDbParameter AddWithValue(string name, object value)
        {
            return Add(new OleDbParameter(name, value));
        }
    }

    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand selectCommand) { command = selectCommand; }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            command = new OleDbCommand(selectCommandText, connection);
        }

        public int Fill(DataSet dataSet)
        {
            using (OdbcCommand odbc = command.ToOdbc())
            {
                return new OdbcDataAdapter(odbc).Fill(dataSet);
            }
        }
    }

    public sealed class OleDbCommandBuilder
    {
        /// <summary>
        /// Quotes by the data source's own rules, which needs the connection open.
        /// </summary>
        public string QuoteIdentifier(string unquotedIdentifier, OleDbConnection connection)
        {
            return new OdbcCommandBuilder().QuoteIdentifier(unquotedIdentifier, connection.Inner);
        }
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }
}
