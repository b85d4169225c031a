using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Connection strings of the local MariaDB and direct access to it for arranging and checking
    /// rows. The tests need the database that scripts/setup.sh brings up and ODBCINI set to
    /// stubs/odbc.ini.
    /// </summary>
    static class Db
    {
        public const string OleDb = "Provider=OraOLEDB.Oracle;Data Source=devdb.example;User Id=testuser;Password=your_password;";
        public const string MissingOleDb = "Provider=OraOLEDB.Oracle;Data Source=nosuchdsn;User Id=testuser;Password=your_password;";
        public const string MySql = "Server=127.0.0.1;Database=devdb;Uid=testuser;Pwd=your_password;";

        /// <summary>valx_put(p10) inserts a row with VAL10 = p10 and VAL20 = 'proc', then selects it.</summary>
        public static void CreateProcedure()
        {
            Run("CREATE OR REPLACE PROCEDURE valx_put(IN p10 VARCHAR(50)) BEGIN "
                + "INSERT INTO VALX (VAL10, VAL20) VALUES (p10, 'proc'); SELECT * FROM VALX WHERE VAL10 = p10; END");
        }

        public static int Run(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(MySql))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static long Count(string where, params object[] values)
        {
            return (long)Scalar("SELECT COUNT(*) FROM VALX WHERE " + where, values);
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(MySql))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>Gives the test its own rows: removes every VALX row whose VAL10 starts with the prefix.</summary>
        public static void Clear(string prefix)
        {
            Run("DELETE FROM VALX WHERE VAL10 LIKE @p0", prefix + "%");
        }
    }
}
