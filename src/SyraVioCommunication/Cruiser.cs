using System;
using System.Collections.Generic;
using SyraVioCommunication.Generic.DataBase;

namespace SyraVioCommunication.Cruiser
{
    /// <summary>
    /// Turns the reminders or occasions due by the end of today that are not generated yet into
    /// messages, one dictionary entry per reminder or occasion, then marks them generated.
    /// </summary>
    internal static class MessageGenerator
    {
        /// <param name="sql">Gives ID, Subject, MessageText, due time, Mobile and Email of each
        /// recipient of each due item; @p0 is the end of today.</param>
        /// <param name="messageRate">SMS a second: within an entry each next SMS is scheduled
        /// 1/messageRate second later; 0 spaces none.</param>
        internal static void Generate(string connectionString, string table, string sql, bool smsTraffic, bool emailTraffic, int messageRate,
            Dictionary<int, List<Comm_SMS_Message>> smsMessages, Dictionary<int, List<Comm_Email_Message>> emailMessages)
        {
            var rows = Db.Query(connectionString, sql,
                row => new { ID = row.GetInt32(0), Subject = row.GetString(1), Text = row.GetString(2), DueOn = row.GetDateTime(3), Mobile = Db.Text(row, 4), Email = Db.Text(row, 5) },
                DateTime.Today.AddDays(1));
            foreach (var row in rows)
            {
                if (!smsMessages.ContainsKey(row.ID))
                {
                    smsMessages[row.ID] = new List<Comm_SMS_Message>();
                    emailMessages[row.ID] = new List<Comm_Email_Message>();
                }
                var sms = smsMessages[row.ID];
                if (smsTraffic && !string.IsNullOrEmpty(row.Mobile))
                    sms.Add(new Comm_SMS_Message { Mobile = row.Mobile, MessageText = row.Text, ScheduledOn = messageRate > 0 ? row.DueOn.AddSeconds((double)sms.Count / messageRate) : row.DueOn });
                if (emailTraffic && !string.IsNullOrEmpty(row.Email))
                    emailMessages[row.ID].Add(new Comm_Email_Message { Email = row.Email, Subject = row.Subject, Body = row.Text });
            }
            foreach (var id in smsMessages.Keys)
                Db.Execute(connectionString, "UPDATE " + table + " SET IsGenerated = 1 WHERE ID = @p0", id);
        }
    }

    /// <summary>
    /// A reminder goes to its own contact.
    /// </summary>
    public class Reminder
    {
        public Dictionary<int, List<Comm_SMS_Message>> ReminderSMSMessages = new Dictionary<int, List<Comm_SMS_Message>>();
        public Dictionary<int, List<Comm_Email_Message>> ReminderEmailMessages = new Dictionary<int, List<Comm_Email_Message>>();

        public void GenerateReminderMessages(string connectionString, bool smsTraffic, bool emailTraffic, int messageRate)
        {
            MessageGenerator.Generate(connectionString, "Comm_Reminder",
                "SELECT r.ID, r.Subject, r.MessageText, r.ReminderOn, c.Mobile, c.Email FROM Comm_Reminder r LEFT JOIN Comm_Contact c ON c.ID = r.ContactID "
                + "WHERE r.IsGenerated = 0 AND r.ReminderOn < @p0 ORDER BY r.ID",
                smsTraffic, emailTraffic, messageRate, ReminderSMSMessages, ReminderEmailMessages);
        }
    }

    /// <summary>
    /// An occasion goes to every contact.
    /// </summary>
    public class Occasion
    {
        public Dictionary<int, List<Comm_SMS_Message>> OccasionsSMSMessages = new Dictionary<int, List<Comm_SMS_Message>>();
        public Dictionary<int, List<Comm_Email_Message>> OccasionsEmailMessages = new Dictionary<int, List<Comm_Email_Message>>();

        public void GenerateOccasionsMessages(string connectionString, bool smsTraffic, bool emailTraffic, int messageRate)
        {
            MessageGenerator.Generate(connectionString, "Comm_Occasion",
                "SELECT o.ID, o.Subject, o.MessageText, o.OccasionOn, c.Mobile, c.Email FROM Comm_Occasion o LEFT JOIN Comm_Contact c ON TRUE "
                + "WHERE o.IsGenerated = 0 AND o.OccasionOn < @p0 ORDER BY o.ID, c.ID",
                smsTraffic, emailTraffic, messageRate, OccasionsSMSMessages, OccasionsEmailMessages);
        }
    }
}
