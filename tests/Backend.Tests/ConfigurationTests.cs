/*
 * Runs one shared check against two Configuration classes that read and write the CONFIGURATION
 * table through an OLE DB connection string, while setup and the final count use MySqlClient
 * directly on the same database. Check takes delegates for constructing, listing and saving, so
 * both classes go through identical steps without a common interface. Each run gets rows for its
 * own application name plus a sibling with an _other suffix, which shows how loading filters by
 * application name.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Xunit;

namespace Backend.Tests
{
    /// <summary>002's and 003's Configuration on the CONFIGURATION table through the OLE DB connector.</summary>
    public class ConfigurationTests
    {
        [Fact]
        public void Drasanex_LoadsAndSaves()
        {
            Check("cfg002", app => new DRASANEX.Framework.Configuration.Configuration(Db.OleDb, app),
                c => c.ConfigurationList, (c, k, v) => c.SaveConfiguration(k, v));
        }

        [Fact]
        public void Evvinor_LoadsAndSaves()
        {
            Check("cfg003", app => new EVVINOR.Framework.Configuration.Configuration(Db.OleDb, app),
                c => c.ConfigurationList, (c, k, v) => c.SaveConfiguration(k, v));
        }

        /// <summary>
        /// T stays generic because the two classes expose ConfigurationList and SaveConfiguration
        /// with the same shapes.
        /// </summary>
        static void Check<T>(string app, Func<string, T> load, Func<T, Dictionary<string, string>> list, Func<T, string, string, bool> save)
        {
            // Removing both names first lets the test run again after a failed run.
            Db.Run("DELETE FROM CONFIGURATION WHERE APPLICATIONNAME IN (@p0, @p1)", app, app + "_other");
            // Keys carry the application name as a prefix: for app cfg002 the keys are
            // cfg002.colour and cfg002_other.key.
            Db.Run("INSERT INTO CONFIGURATION VALUES (NEXTVAL(seq_configuration), CONCAT(@p0, '.colour'), 'red', @p0), "
                + "(NEXTVAL(seq_configuration), CONCAT(@p1, '.key'), 'x', @p1)", app, app + "_other");
            string colour = app + ".colour", size = app + ".size";

            T config = load(app);
            // Loaded with its own name, the list holds only that application's key and not the
            // sibling's.
            Assert.Equal(new Dictionary<string, string> { { colour, "red" } }, list(config));
            // An empty name loads the rows of every application.
            Dictionary<string, string> all = list(load(""));
            Assert.Equal("red", all[colour]);
            Assert.Equal("x", all[app + "_other.key"]);

            Assert.True(save(config, colour, "blue"));
            // Saving the value a key already has still succeeds.
            Assert.True(save(config, colour, "blue"));
            // The first save of size inserts a new key, and the second updates it.
            Assert.True(save(config, size, "10"));
            Assert.True(save(config, size, "12"));
            Assert.Equal("12", list(config)[size]);
            // Loaded without an application name, the update of an existing key matches no row.
            Assert.False(save(load(""), colour, "green"));
            // A fresh load sees both keys; the count then shows exactly two IDs for the
            // application, both non-null, so the repeated saves added no extra rows.
            Assert.Equal(new Dictionary<string, string> { { colour, "blue" }, { size, "12" } }, list(load(app)));
            Assert.Equal(2L, Scalar("SELECT COUNT(DISTINCT ID) FROM CONFIGURATION WHERE APPLICATIONNAME = @p0 AND ID IS NOT NULL", app));
        }

        static object Scalar(string sql, object value)
        {
            using (MySqlConnection connection = new MySqlConnection(Db.MySql))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                // Binds the single value as @p0, the name used in the query.
                command.Parameters.AddWithValue("@p0", value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
