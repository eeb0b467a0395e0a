// Stands in for the store's SQL Server: the few System.Data.SqlClient members that
// TenderViewHelper calls, each handing on to PostgreSQL through Npgsql. The SQL goes on as
// written but for two spellings PostgreSQL can't read; stubs/schema.sql supplies the rest.
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Opens the PostgreSQL database that the connection string names.
    /// </summary>
    class SqlConnection : IDisposable
    {
        internal NpgsqlConnection npgConnection;

        public SqlConnection(string strConnectionString)
        {
            npgConnection = new NpgsqlConnection(strConnectionString);
        }

        public void Open()
        {
            npgConnection.Open();
        }

        public void Close()
        {
            npgConnection.Close();
        }

        public void Dispose()
        {
            npgConnection.Dispose();
        }
    }

    /// <summary>
    /// Runs the T-SQL text on PostgreSQL: [Name] becomes "name", lower case as PostgreSQL folds
    /// unquoted names, and the WITH(NOLOCK) hint is dropped.
    /// </summary>
    class SqlCommand : NpgsqlCommand
    {
        public SqlCommand(string strSQL, SqlConnection Conn)
            : base(ToPostgreSQL(strSQL), Conn.npgConnection)
        {
        }

        static string ToPostgreSQL(string strSQL)
        {
            strSQL = Regex.Replace(strSQL, @"WITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
            return Regex.Replace(strSQL, @"\[(\w+)\]", m => "\"" + m.Groups[1].Value.ToLowerInvariant() + "\"");
        }
    }

    /// <summary>
    /// A parameter passed on by its name.
    /// </summary>
    class SqlParameter : NpgsqlParameter
    {
        public SqlParameter(string strName, object objValue)
            : base(strName, objValue)
        {
        }
    }

    /// <summary>
    /// Fills a DataTable with the rows of the command's query.
    /// </summary>
    class SqlDataAdapter
    {
        SqlCommand Cmd;

        public SqlDataAdapter(SqlCommand Cmd)
        {
            this.Cmd = Cmd;
        }

        public int Fill(DataTable dt)
        {
            using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(Cmd))
            {
                return da.Fill(dt);
            }
        }
    }
}
