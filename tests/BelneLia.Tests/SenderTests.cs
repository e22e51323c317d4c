/*
 * Runs the service as its own process against a freshly reset database and checks how it sends SMS
 * and e-mail jobs. Each test seeds job and message rows, starts the service, and polls the
 * database until the job reaches Done or an expected error appears. It then compares message
 * statuses, log rows and the text printed by the SMSC and SMTP servers. The log tables and the
 * printed output are shared, so each test resets the database before it starts.
 */
using System;
using System.Linq;
using Xunit;
using static BelneLia.Tests.Setup;

namespace BelneLia.Tests
{
    public class SenderTests
    {
        /// <summary>
        /// Inserts a job in the Sending state with one Pending message per mobile and returns the
        /// job's ID. A mobile ending in 2, such as 0991000002, gets non-ASCII text, so a test can
        /// check that such text reaches the server unchanged.
        /// </summary>
        static int SmsJob(DateTime scheduledOn, params string[] mobiles)
        {
            int job = Insert("INSERT INTO Comm_SMS_Job (CreatedBy, CreatedOn, IsScheduled, ScheduledOn, Status) VALUES ('test', NOW(), 1, @p0, 'Sending')", scheduledOn);
            foreach (var mobile in mobiles)
                Execute("INSERT INTO Comm_SMS_Message (JobID, Mobile, MessageText, ScheduledOn, Status) VALUES (@p0, @p1, @p2, @p3, 'Pending')",
                    job, mobile, mobile.EndsWith("2") ? "مرحبا" : "Hello", scheduledOn);
            return job;
        }

        [Fact]
        public void DueSmsGoFromTheShortCodeAnEmptyMobileFailsAndStopLogsTheCount()
        {
            ResetDatabase();
            // The due job was scheduled a minute ago and includes an empty mobile, which should be
            // its only Failed message. The later job is due in an hour and must keep its Sending
            // and Pending states.
            int due = SmsJob(DateTime.Now.AddMinutes(-1), "0991000001", "0991000002", "");
            int later = SmsJob(DateTime.Now.AddHours(1), "0991000003");
            using (var service = new RunningService())
            {
                WaitUntil(() => Value("SELECT Status FROM Comm_SMS_Job WHERE ID = @p0", due) == "Done", "the due SMS job to be done");
                // Stopping here, before the assertions, gives the service a chance to write the
                // session-end line that the last assertion reads.
                service.Stop();
            }
            Assert.Equal(new[] { "Sent", "Sent", "Failed" }, Column("SELECT Status FROM Comm_SMS_Message WHERE JobID = @p0 ORDER BY ID", due));
            Assert.DoesNotContain(null, Column("SELECT SentOn FROM Comm_SMS_Message WHERE JobID = @p0", due));
            Assert.Equal(new[] { "Sending Pending" }, Column("SELECT CONCAT(j.Status, ' ', m.Status) FROM Comm_SMS_Job j JOIN Comm_SMS_Message m ON m.JobID = j.ID WHERE j.ID = @p0", later));
            // 1234 is the sender these lines expect for every SMS.
            Assert.Contains("SMS from 1234 to 0991000001: Hello\n", StandInOutput());
            Assert.Contains("SMS from 1234 to 0991000002: مرحبا\n", StandInOutput());
            // Only lines shaped like "SMS ... to ..." are compared, one per message in ID order,
            // so the empty mobile's line is the only error.
            Assert.Equal(new[] { "False", "False", "True" }, Column("SELECT IsError FROM Comm_SMS_Log WHERE Message LIKE 'SMS % to %' ORDER BY ID"));
            // The count is 2 for three messages, because the failed empty mobile is not counted.
            Assert.Contains("SMS session ended, SMS sent: 2", Column("SELECT Message FROM Comm_SMS_Log"));
        }

        [Fact]
        public void ARefusedBindIsLoggedAndTheServiceGoesOn()
        {
            ResetDatabase();
            Execute("UPDATE Comm_SMS_Connection SET Password = 'wrong'");
            using (var service = new RunningService())
            {
                WaitUntil(() => Column("SELECT Message FROM Comm_Service_Log WHERE IsError")
                    .Any(message => message.StartsWith("Error occure while starting SMS Sender Process The SMSC refused the bind")), "the bind's error");
                // Ticks already logged are counted first, so the wait below passes only on a tick
                // after the bind failure, showing that the timer keeps running.
                int ticks = Column("SELECT ID FROM Comm_Service_Log WHERE Message = 'Cruiser Timer tick'").Length;
                WaitUntil(() => Column("SELECT ID FROM Comm_Service_Log WHERE Message = 'Cruiser Timer tick'").Length > ticks, "another cruiser tick");
                Assert.True(service.Running);
            }
        }

        [Fact]
        public void EmailGoesFromTheFromAddressAndAnEmptyAddressFails()
        {
            ResetDatabase();
            // IsScheduled is 0 and ScheduledOn is left unset, so the job is expected to go out at
            // once.
            int job = Insert("INSERT INTO Comm_Email_Job (CreatedBy, CreatedOn, IsScheduled, Status) VALUES ('test', NOW(), 0, 'Sending')");
            foreach (var email in new[] { "ann@example.test", "bob@example.test", "" })
                Execute("INSERT INTO Comm_Email_Message (JobID, Email, Subject, Body, Status) VALUES (@p0, @p1, @p2, 'Body', 'Pending')", job, email, "About " + email);
            using (new RunningService())
                WaitUntil(() => Value("SELECT Status FROM Comm_Email_Job WHERE ID = @p0", job) == "Done", "the e-mail job to be done");
            Assert.Equal(new[] { "Sent", "Sent", "Failed" }, Column("SELECT Status FROM Comm_Email_Message WHERE JobID = @p0 ORDER BY ID", job));
            Assert.Contains("Mail from service@syravio.test to bob@example.test: About bob@example.test\n", StandInOutput());
            Assert.Equal(new[] { "False", "False", "True" }, Column("SELECT IsError FROM Comm_Email_Log WHERE Message LIKE 'Email % to %' ORDER BY ID"));
        }
    }
}
