using System;
using System.Collections.Generic;
using System.Linq;
using SyraVioCommunication.Generic.DataBase;

namespace SyraVioCommunication.Generic.Business
{
    /// <summary>
    /// A job of the table named as TJob, and its messages. A job goes New, Approved, Sending,
    /// Done; its messages start Pending.
    /// </summary>
    public abstract class Comm_JobManager<TJob> where TJob : Comm_Job, new()
    {
        protected readonly string connectionString;
        public TJob job = new TJob();

        protected Comm_JobManager(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Stores the job, New, and its messages, Pending, together. Each message's values
        /// follow the job's ID in messageSql's parameters. Returns whether it did.
        /// </summary>
        protected bool AddNewJob(string user, bool isScheduled, DateTime? scheduledOn, string messageSql, IEnumerable<object[]> messages)
        {
            try
            {
                using (var connection = Db.Open(connectionString))
                using (var transaction = connection.BeginTransaction())
                {
                    var insert = Db.Command(connection, "INSERT INTO " + typeof(TJob).Name + " (CreatedBy, CreatedOn, IsScheduled, ScheduledOn, Status) VALUES (@p0, @p1, @p2, @p3, 'New')",
                        user, DateTime.Now, isScheduled, scheduledOn);
                    insert.Transaction = transaction;
                    insert.ExecuteNonQuery();
                    long id = insert.LastInsertedId;
                    foreach (var values in messages)
                    {
                        var message = Db.Command(connection, messageSql, new object[] { id }.Concat(values).ToArray());
                        message.Transaction = transaction;
                        message.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    job.ID = id;
                    return true;
                }
            }
            catch (MySqlConnector.MySqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns the job from New into Approved by the user.
        /// </summary>
        public bool ApproveJob(string user)
        {
            return Db.Execute(connectionString, "UPDATE " + typeof(TJob).Name + " SET Status = 'Approved', ApprovedBy = @p0 WHERE ID = @p1 AND Status = 'New'", user, job.ID) == 1;
        }

        /// <summary>
        /// Turns every Approved job whose time has come, not scheduled or scheduled for a time
        /// passed, into Sending.
        /// </summary>
        public static void ScheduledJobsPooling(string connectionString)
        {
            Db.Execute(connectionString, "UPDATE " + typeof(TJob).Name + " SET Status = 'Sending' WHERE Status = 'Approved' AND (IsScheduled = 0 OR ScheduledOn <= @p0)", DateTime.Now);
        }
    }

    public class SMS_Job : Comm_JobManager<Comm_SMS_Job>
    {
        public SMS_Job(string connectionString) : base(connectionString)
        {
        }

        public bool AddNewJob(string user, List<Comm_SMS_Message> messages, bool isScheduled, DateTime scheduledOn)
        {
            return AddNewJob(user, isScheduled, scheduledOn,
                "INSERT INTO Comm_SMS_Message (JobID, Mobile, MessageText, ScheduledOn, Status) VALUES (@p0, @p1, @p2, @p3, 'Pending')",
                messages.Select(m => new object[] { m.Mobile, m.MessageText, m.ScheduledOn }));
        }
    }

    public class Email_Job : Comm_JobManager<Comm_Email_Job>
    {
        public Email_Job(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// E-mail jobs are not scheduled.
        /// </summary>
        public bool AddNewJob(string user, List<Comm_Email_Message> messages)
        {
            return AddNewJob(user, false, null,
                "INSERT INTO Comm_Email_Message (JobID, Email, Subject, Body, Status) VALUES (@p0, @p1, @p2, @p3, 'Pending')",
                messages.Select(m => new object[] { m.Email, m.Subject, m.Body }));
        }
    }
}
