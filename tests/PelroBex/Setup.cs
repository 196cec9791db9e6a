using System;
using System.Data;
using System.IO;
using System.Linq;
using NUnit.Framework;
using PelroBex.Data;
using PelroBex.Util.Settings;

namespace Tests.PelroBex
{
    /// <summary>
    /// Under Mono, System.Web (HttpUtility included) swaps the configuration system of a process
    /// that isn't hosted, and the custom sections of the .config file can't be read after that.
    /// A console application that uses the framework therefore names its .config file to
    /// AppSettingsHelper, which then reads it itself; the tests do the same, then load the shipped
    /// MariaDB schemas once.
    /// </summary>
    [SetUpFixture]
    public class Setup
    {
        [OneTimeSetUp]
        public void ReadConfigurationThroughTheFrameworkAndLoadTheSchemas()
        {
            AppSettingsHelper.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

            // the framework's own tables and the example application's item table, as shipped
            using (IDbConnection con = ConnectionProvider.Instance().GetConnection("MariaDb"))
            {
                IDbCommand cmd = con.CreateCommand();
                foreach (string file in new[] { "mariadb-schema.sql", "web/mariadb-schema.sql" })
                {
                    string schema = string.Join("\n", File.ReadAllLines(Path.Combine(HostedTests.Web, "..", file)).Where(l => !l.StartsWith("--")));
                    foreach (string sql in schema.Split(';'))
                        if (sql.Trim().Length > 0) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
                }
            }
        }
    }
}
