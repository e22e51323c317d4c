using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SyraVioCommunication.Generic.DataBase;
using Xunit;

// The tests share one database and the stand-ins, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneLia.Tests
{
    /// <summary>
    /// The database and the stand-ins that the README's test command sets up.
    /// </summary>
    static class Setup
    {
        /// <summary>
        /// The service's dbConnectionString, read from src/App.config, which is also this
        /// assembly's config: Mono's settings provider reads only the entry program's config.
        /// </summary>
        public static readonly string ConnectionString = ((ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/BelneLia.ServiceSettings"))
            .Settings.Get("dbConnectionString").Value.ValueXml.InnerText;
        static readonly string Root = FindRoot();

        static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "db", "schema.sql")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }

        /// <summary>
        /// Empties every table, then loads db/schema.sql again, which seeds the settings rows.
        /// </summary>
        public static void ResetDatabase()
        {
            var tables = Db.Query(ConnectionString, "SHOW TABLES", row => row.GetString(0));
            Execute("SET FOREIGN_KEY_CHECKS = 0; " + string.Concat(tables.Select(table => "TRUNCATE TABLE " + table + "; "))
                + "SET FOREIGN_KEY_CHECKS = 1; " + File.ReadAllText(Path.Combine(Root, "db", "schema.sql")));
        }

        public static int Execute(string sql, params object[] values) => Db.Execute(ConnectionString, sql, values);

        public static string[] Column(string sql, params object[] values) =>
            Db.Query(ConnectionString, sql, row => row.IsDBNull(0) ? null : Convert.ToString(row.GetValue(0)), values).ToArray();

        public static string Value(string sql, params object[] values) => Column(sql, values).Single();

        public static int Insert(string sql, params object[] values) => int.Parse(Value(sql + "; SELECT LAST_INSERT_ID()", values));

        /// <summary>
        /// What the SMSC and SMTP stand-ins have printed.
        /// </summary>
        public static string StandInOutput() => File.ReadAllText(Path.Combine(Root, "stubs", "servers.log"));

        public static void WaitUntil(Func<bool> condition, string what)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(200);
            }
        }
    }

    /// <summary>
    /// The service, run by mono-service as the README's start command runs it. Stop and Dispose
    /// end it with SIGTERM, which mono-service turns into OnStop.
    /// </summary>
    sealed class RunningService : IDisposable
    {
        readonly Process process = Process.Start(new ProcessStartInfo("mono-service",
            "--debug -l:" + Path.Combine(Path.GetTempPath(), "BelneLia.Tests.lock") + " " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelneLia.exe")) { UseShellExecute = false });

        public bool Running => !process.HasExited;

        public void Stop()
        {
            if (process.HasExited)
                return;
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            Assert.True(process.WaitForExit(30000), "The service did not stop");
        }

        public void Dispose()
        {
            try
            {
                Stop();
            }
            finally
            {
                if (!process.HasExited)
                    process.Kill();
            }
        }
    }
}
