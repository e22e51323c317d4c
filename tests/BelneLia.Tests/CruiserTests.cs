using System;
using System.Linq;
using SyraVioCommunication.Generic.Business;
using Xunit;
using static BelneLia.Tests.Setup;

namespace BelneLia.Tests
{
    public class CruiserTests
    {
        static int Contact(string name, string mobile, string email) =>
            Insert("INSERT INTO Comm_Contact (Name, Mobile, Email) VALUES (@p0, @p1, @p2)", name, mobile, email);

        /// <summary>
        /// Today plus 23.9 hours is 23:54 today, so the reminder falls on today whenever the test
        /// runs.
        /// </summary>
        static void Reminder(int contact) =>
            Execute("INSERT INTO Comm_Reminder (ContactID, Subject, MessageText, ReminderOn) VALUES (@p0, 'Reminder', 'See you tonight', @p1)", contact, DateTime.Today.AddHours(23.9));

        static void Occasion() =>
            Execute("INSERT INTO Comm_Occasion (Subject, MessageText, OccasionOn) VALUES ('Occasion', 'Happy holidays', @p0)", DateTime.Today.AddHours(10));

        /// <summary>
        /// Sets the next execution two days back and runs the service until its cruiser has
        /// moved it ahead of now; gives the time it was set to.
        /// </summary>
        static DateTime RunCruiser()
        {
            var start = DateTime.Now.AddDays(-2);
            // The time is cut to whole seconds, e.g. 12:00:00.7 becomes 12:00:00, so the value
            // read back can equal start.AddDays(3) exactly.
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            // Two days back makes the cruiser catch up over several runs.
            Execute("UPDATE Comm_Setting_Traffic SET ServiceCrusierNextExecution = @p0", start);
            using (new RunningService())
                WaitUntil(() => DateTime.Parse(Value("SELECT ServiceCrusierNextExecution FROM Comm_Setting_Traffic")) > DateTime.Now, "the cruiser's runs");
            return start;
        }

        [Fact]
        public void DailyRunMakesApprovedJobsOnceForDueRemindersAndOccasions()
        {
            ResetDatabase();
            // At four messages a second, two messages of the same job are scheduled 0.25 s apart.
            Execute("UPDATE Comm_SMS_Connection SET MessageRate = 4");
            Reminder(Contact("Ann", "0991000001", "ann@example.test"));
            Contact("Bob", "0991000002", "bob@example.test");
            Occasion();

            var start = RunCruiser();

            // Three catch-up runs, one day each; only the first makes jobs.
            Assert.Equal(start.AddDays(3), DateTime.Parse(Value("SELECT ServiceCrusierNextExecution FROM Comm_Setting_Traffic")));
            foreach (var kind in new[] { "SMS", "Email" })
            {
                // Each kind gets two jobs, the reminder's and the occasion's, both approved by
                // System.
                Assert.Equal(new[] { "Approved System", "Approved System" }, Column("SELECT CONCAT(Status, ' ', ApprovedBy) FROM Comm_" + kind + "_Job ORDER BY ID"));
                // The reminder's job has Ann alone; the occasion's job goes to both contacts.
                Assert.Equal(new[] { "1", "2" }, Column("SELECT COUNT(*) FROM Comm_" + kind + "_Message GROUP BY JobID ORDER BY JobID"));
            }
            // 250000 microseconds is 1/4 s, the gap that MessageRate 4 gives.
            Assert.Equal("250000", Value("SELECT TIMESTAMPDIFF(MICROSECOND, MIN(ScheduledOn), MAX(ScheduledOn)) FROM Comm_SMS_Message WHERE JobID = 2"));
            // Both sources are marked generated, which goes with the later runs making no further
            // jobs.
            Assert.Equal(new[] { "1", "1" }, Column("SELECT IsGenerated FROM Comm_Reminder UNION ALL SELECT IsGenerated FROM Comm_Occasion"));
        }

        [Fact]
        public void OnlyContactsWithAMobileGetSmsAndAnEmptyListMakesNoJob()
        {
            ResetDatabase();
            // With rate 0, every message gets the same ScheduledOn.
            Execute("UPDATE Comm_SMS_Connection SET MessageRate = 0");
            Contact("Ann", "0991000001", "ann@example.test");
            Contact("Bob", "0991000002", null);
            Reminder(Contact("Cid", null, "cid@example.test"));
            Occasion();

            RunCruiser();

            // Cid's reminder makes no SMS job because Cid has no mobile; only the occasion's job
            // remains.
            Assert.Equal("1", Value("SELECT COUNT(*) FROM Comm_SMS_Job"));
            Assert.Equal(new[] { "0991000001", "0991000002" }, Column("SELECT Mobile FROM Comm_SMS_Message ORDER BY ID"));
            Assert.Equal("1", Value("SELECT COUNT(DISTINCT ScheduledOn) FROM Comm_SMS_Message"));
            // Cid's reminder mail comes first, then the occasion mail to Ann and Cid; Bob has no
            // e-mail address and gets none.
            Assert.Equal(new[] { "cid@example.test", "ann@example.test", "cid@example.test" }, Column("SELECT Email FROM Comm_Email_Message ORDER BY ID"));
        }

        [Fact]
        public void EmailJobsComeWhileSmsTrafficIsOff()
        {
            ResetDatabase();
            Execute("UPDATE Comm_Setting_Traffic SET EnableSMSTraffic = 0");
            Reminder(Contact("Ann", "0991000001", "ann@example.test"));

            RunCruiser();

            Assert.Equal("0", Value("SELECT COUNT(*) FROM Comm_SMS_Job"));
            Assert.Equal(new[] { "Approved" }, Column("SELECT Status FROM Comm_Email_Job"));
        }

        [Fact]
        public void NeitherAMissingTrafficRowNorAMissingSmsConnectionStopsTheCruiser()
        {
            ResetDatabase();
            Execute("DELETE FROM Comm_SMS_Connection; DELETE FROM Comm_Setting_Traffic");
            Reminder(Contact("Ann", "0991000001", "ann@example.test"));

            using (new RunningService())
            {
                // The text must match the logged message letter for letter.
                WaitUntil(() => Column("SELECT Message FROM Comm_Service_Log").Contains("Traffic informaiton was not found"), "a tick without the traffic row");
                // This positional insert depends on the table's column order. A next execution an
                // hour back makes the next tick run the cruiser.
                Execute("INSERT INTO Comm_Setting_Traffic VALUES (1, 1, 1, @p0, 1)", DateTime.Now.AddHours(-1));
                WaitUntil(() => DateTime.Parse(Value("SELECT ServiceCrusierNextExecution FROM Comm_Setting_Traffic")) > DateTime.Now, "the cruiser's run");
            }

            Assert.Equal(new[] { "Approved" }, Column("SELECT Status FROM Comm_SMS_Job"));
            Assert.Equal(new[] { "Approved" }, Column("SELECT Status FROM Comm_Email_Job"));
        }

        [Fact]
        public void PoolingReleasesApprovedJobsWhoseTimeHasCome()
        {
            ResetDatabase();
            const string job = "INSERT INTO Comm_{0}_Job (CreatedBy, CreatedOn, IsScheduled, ScheduledOn, Status) VALUES ('test', NOW(), @p0, @p1, @p2)";
            Execute(string.Format(job, "SMS"), false, null, "Approved");
            // A scheduled job whose time has passed is released, like an unscheduled Approved job.
            Execute(string.Format(job, "SMS"), true, DateTime.Now.AddMinutes(-1), "Approved");
            // A job due tomorrow stays Approved, and a New job is never released.
            Execute(string.Format(job, "SMS"), true, DateTime.Now.AddDays(1), "Approved");
            Execute(string.Format(job, "SMS"), false, null, "New");
            Execute(string.Format(job, "Email"), false, null, "Approved");

            SMS_Job.ScheduledJobsPooling(ConnectionString);
            Email_Job.ScheduledJobsPooling(ConnectionString);

            Assert.Equal(new[] { "Sending", "Sending", "Approved", "New" }, Column("SELECT Status FROM Comm_SMS_Job ORDER BY ID"));
            Assert.Equal(new[] { "Sending" }, Column("SELECT Status FROM Comm_Email_Job"));
        }

        [Fact]
        public void EachTickClearsTheLogsOlderThanTheConnectionsKeepThem()
        {
            ResetDatabase();
            // With SMSLogs at 2 days, entries 2.5 days old are cleared from the service and SMS
            // logs, and entries 1 day old stay.
            Execute("UPDATE Comm_SMS_Connection SET SMSLogs = 2");
            const string log = "INSERT INTO {0} (LogDate, Message) VALUES (@p0, 'old'), (@p1, 'new')";
            Execute(string.Format(log, "Comm_Service_Log"), DateTime.Now.AddDays(-2.5), DateTime.Now.AddDays(-1));
            Execute(string.Format(log, "Comm_SMS_Log"), DateTime.Now.AddDays(-2.5), DateTime.Now.AddDays(-1));
            // EmailLogs is null: three days.
            Execute(string.Format(log, "Comm_Email_Log"), DateTime.Now.AddDays(-4), DateTime.Now.AddDays(-2.5));

            using (new RunningService())
                WaitUntil(() => Column("SELECT Message FROM Comm_Service_Log").Contains("Cruiser Timer tick"), "a cruiser tick");

            foreach (var table in new[] { "Comm_Service_Log", "Comm_SMS_Log", "Comm_Email_Log" })
                Assert.Equal(new[] { "new" }, Column("SELECT Message FROM " + table + " WHERE Message IN ('old', 'new')"));
        }
    }
}
