using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace SyraVioCommunication.Generic.DataBase
{
    /// <summary>
    /// Runs SQL on the database that the connection string names. Values go in as parameters
    /// @p0, @p1, ... in the order given.
    /// </summary>
    internal static class Db
    {
        internal static MySqlConnection Open(string connectionString)
        {
            var connection = new MySqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        internal static MySqlCommand Command(MySqlConnection connection, string sql, params object[] values)
        {
            var command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        internal static int Execute(string connectionString, string sql, params object[] values)
        {
            using (var connection = Open(connectionString))
                return Command(connection, sql, values).ExecuteNonQuery();
        }

        internal static List<T> Query<T>(string connectionString, string sql, Func<IDataRecord, T> read, params object[] values)
        {
            var rows = new List<T>();
            using (var connection = Open(connectionString))
            using (var reader = Command(connection, sql, values).ExecuteReader())
                while (reader.Read())
                    rows.Add(read(reader));
            return rows;
        }

        internal static string Text(IDataRecord row, int i) => row.IsDBNull(i) ? null : row.GetString(i);

        internal static int? Number(IDataRecord row, int i) => row.IsDBNull(i) ? (int?)null : row.GetInt32(i);
    }

    #region Logs

    /// <summary>
    /// A log table named as the class T: rows of LogDate, Message and IsError.
    /// </summary>
    public abstract class Comm_Log<T>
    {
        public static void AddLog(string connectionString, string message, bool isError = false)
        {
            Db.Execute(connectionString, "INSERT INTO " + typeof(T).Name + " (LogDate, Message, IsError) VALUES (@p0, @p1, @p2)", DateTime.Now, message, isError);
        }

        /// <summary>
        /// Deletes the rows older than the given number of days.
        /// </summary>
        public static void ClearLog(string connectionString, int days)
        {
            Db.Execute(connectionString, "DELETE FROM " + typeof(T).Name + " WHERE LogDate < @p0", DateTime.Now.AddDays(-days));
        }
    }

    public class Comm_Service_Log : Comm_Log<Comm_Service_Log>
    {
    }

    public class Comm_SMS_Log : Comm_Log<Comm_SMS_Log>
    {
    }

    public class Comm_Email_Log : Comm_Log<Comm_Email_Log>
    {
    }

    #endregion

    #region Settings

    public class Comm_Setting_Traffic
    {
        public bool EnableSMSTraffic;
        public bool EnableEmailTraffic;
        public DateTime ServiceCrusierNextExecution;

        /// <summary>
        /// The settings row, or null when there is none.
        /// </summary>
        public static Comm_Setting_Traffic GetInfo(string connectionString)
        {
            return Db.Query(connectionString, "SELECT EnableSMSTraffic, EnableEmailTraffic, ServiceCrusierNextExecution FROM Comm_Setting_Traffic LIMIT 1",
                row => new Comm_Setting_Traffic { EnableSMSTraffic = row.GetBoolean(0), EnableEmailTraffic = row.GetBoolean(1), ServiceCrusierNextExecution = row.GetDateTime(2) }).FirstOrDefault();
        }

        public static void UpdateServiceStatus(string connectionString, bool isRunning)
        {
            Db.Execute(connectionString, "UPDATE Comm_Setting_Traffic SET ServiceStatus = @p0", isRunning);
        }

        public static void UpdateNextExecutionDate(string connectionString, DateTime nextExecution)
        {
            Db.Execute(connectionString, "UPDATE Comm_Setting_Traffic SET ServiceCrusierNextExecution = @p0", nextExecution);
        }
    }

    public class Comm_SMS_Connection
    {
        public string Host;
        public int Port;
        public string UserName;
        public string Password;
        /// <summary>The account's short code, the sender address of its SMS.</summary>
        public string AccountName;
        /// <summary>SMS a second.</summary>
        public int MessageRate;
        /// <summary>Days the logs are kept.</summary>
        public int? SMSLogs;

        /// <summary>
        /// The SMS connection row, or null when there is none.
        /// </summary>
        public static Comm_SMS_Connection GetSMSConnectionInformation(string connectionString)
        {
            return Db.Query(connectionString, "SELECT Host, Port, UserName, Password, AccountName, MessageRate, SMSLogs FROM Comm_SMS_Connection LIMIT 1",
                row => new Comm_SMS_Connection
                {
                    Host = row.GetString(0),
                    Port = row.GetInt32(1),
                    UserName = row.GetString(2),
                    Password = row.GetString(3),
                    AccountName = row.GetString(4),
                    MessageRate = row.GetInt32(5),
                    SMSLogs = Db.Number(row, 6)
                }).FirstOrDefault();
        }
    }

    public class Comm_Email_Connection
    {
        public string Host;
        public int Port;
        public string UserName;
        public string Password;
        public string FromAddress;
        public bool EnableSSL;
        /// <summary>Days the logs are kept.</summary>
        public int? EmailLogs;

        /// <summary>
        /// The e-mail connection row, or null when there is none.
        /// </summary>
        public static Comm_Email_Connection GetEmailConnectionInfo(string connectionString)
        {
            return Db.Query(connectionString, "SELECT Host, Port, UserName, Password, FromAddress, EnableSSL, EmailLogs FROM Comm_Email_Connection LIMIT 1",
                row => new Comm_Email_Connection
                {
                    Host = row.GetString(0),
                    Port = row.GetInt32(1),
                    UserName = row.GetString(2),
                    Password = row.GetString(3),
                    FromAddress = row.GetString(4),
                    EnableSSL = row.GetBoolean(5),
                    EmailLogs = Db.Number(row, 6)
                }).FirstOrDefault();
        }
    }

    #endregion

    #region Jobs and messages

    /// <summary>
    /// A job row of the table named as the derived class.
    /// </summary>
    public abstract class Comm_Job
    {
        public long ID;
    }

    public class Comm_SMS_Job : Comm_Job
    {
    }

    public class Comm_Email_Job : Comm_Job
    {
    }

    public class Comm_SMS_Message
    {
        public string Mobile;
        public string MessageText;
        public DateTime? ScheduledOn;
    }

    public class Comm_Email_Message
    {
        public string Email;
        public string Subject;
        public string Body;
    }

    /// <summary>
    /// The sending of the messages of the tables Comm_{kind}_Message and Comm_{kind}_Job.
    /// </summary>
    internal static class Outbox
    {
        /// <summary>
        /// Sets the message Sent, or Failed when there is an error.
        /// </summary>
        internal static void Record(string connectionString, string kind, int messageId, string error)
        {
            Db.Execute(connectionString, "UPDATE Comm_" + kind + "_Message SET Status = @p0, SentOn = @p1 WHERE ID = @p2", error == null ? "Sent" : "Failed", DateTime.Now, messageId);
        }

        /// <summary>
        /// Sets every Sending job with nothing Pending left to Done.
        /// </summary>
        internal static void CloseFinishedJobs(string connectionString, string kind)
        {
            Db.Execute(connectionString, "UPDATE Comm_" + kind + "_Job j SET Status = 'Done' WHERE Status = 'Sending' AND NOT EXISTS "
                + "(SELECT 1 FROM Comm_" + kind + "_Message m WHERE m.JobID = j.ID AND m.Status = 'Pending')");
        }
    }

    #endregion
}
