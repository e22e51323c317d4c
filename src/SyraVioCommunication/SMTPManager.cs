using System;
using System.Net;
using System.Net.Mail;
using System.Threading;
using SyraVioCommunication.Generic.DataBase;

namespace SyraVioCommunication
{
    /// <summary>
    /// Sends the e-mail of the Sending jobs through the e-mail connection.
    /// </summary>
    public class SMTPManager
    {
        readonly string connectionString;

        public SMTPManager(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Starts the sending loop and returns.
        /// </summary>
        public void StartEmailSenderProcess()
        {
            // The connection settings are read once, before the loop starts, so later changes to
            // the e-mail connection are not seen until the process is started again.
            var settings = Comm_Email_Connection.GetEmailConnectionInfo(connectionString);
            // A background thread does not keep the process alive, and this method returns as soon
            // as the thread starts.
            new Thread(() => SendPendingEmails(settings)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Every second, sends each Pending e-mail of the Sending jobs.
        /// </summary>
        void SendPendingEmails(Comm_Email_Connection settings)
        {
            while (true)
            {
                try
                {
                    // The query runs again on every pass, so each pass sees the Pending messages
                    // of jobs that are Sending at that moment, in ID order.
                    var due = Db.Query(connectionString, "SELECT m.ID, m.Email, m.Subject, m.Body FROM Comm_Email_Message m JOIN Comm_Email_Job j ON j.ID = m.JobID "
                        + "WHERE j.Status = 'Sending' AND m.Status = 'Pending' ORDER BY m.ID",
                        row => new { ID = row.GetInt32(0), Email = row.GetString(1), Subject = row.GetString(2), Body = row.GetString(3) });
                    // Each pass gets a new client, which is disposed when that pass ends.
                    using (var smtp = new SmtpClient(settings.Host, settings.Port) { EnableSsl = settings.EnableSSL })
                    {
                        // An empty user name means no credentials are set on the client.
                        if (settings.UserName != "")
                            smtp.Credentials = new NetworkCredential(settings.UserName, settings.Password);
                        foreach (var email in due)
                        {
                            string error = null;
                            // Each message gets its own try, so one failed message, such as an
                            // empty address, is recorded and the rest of the pass goes on.
                            try
                            {
                                smtp.Send(new MailMessage(settings.FromAddress, email.Email, email.Subject, email.Body));
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                            }
                            // A null error records the message as sent; any other value records it
                            // as failed.
                            Outbox.Record(connectionString, "Email", email.ID, error);
                            Comm_Email_Log.AddLog(connectionString, "Email " + email.ID + " to " + email.Email + (error == null ? " sent" : " failed, " + error), error != null);
                        }
                    }
                    // This runs only after every message of the pass has been recorded.
                    Outbox.CloseFinishedJobs(connectionString, "Email");
                }
                catch (Exception ex)
                {
                    // A failure in the query, the client or the recording ends only this pass, and
                    // the loop goes on.
                    Comm_Email_Log.AddLog(connectionString, "Error occured while sending Email " + ex.Message, true);
                }
                // The pause also follows a failed pass, so an unreachable database is retried once
                // a second.
                Thread.Sleep(1000);
            }
        }
    }
}
