/*
 * Runs as a Windows service that sends SMS and e-mail traffic driven by database settings. OnStart
 * loads the connection string, starts one SMS and one e-mail sender thread, marks the service as
 * running and enables the one-second cruiser timer. Each cruiser tick prunes logs and, once the
 * stored next-execution time has passed, builds reminder and occasion messages, turns each
 * non-empty group into a job, approves it, and moves the execution time forward one day. A second
 * timer, enabled when the component is built, polls scheduled SMS and e-mail jobs. The connection
 * string field is the only state held in memory; everything else is read from and written to the
 * database on each call.
 */
#region Directives
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using ServiceDebuggerHelper;
using SyraVioCommunication.Generic.Business;
using SyraVioCommunication.Generic.DataBase;
using SyraVioCommunication;
using SyraVioCommunication.Cruiser;
#endregion

namespace BelneLia
{
    /// <summary>
    /// Service class hosted by ServiceBase.Run in Program.Main; the lifecycle overrides and both
    /// timer handlers all share the connection string field.
    /// </summary>
    public class BelneLia : DebuggableService
    {
        #region Constructor
        /// <summary>
        /// Builds the two timers and sets the service name; the polling timer is already enabled
        /// when the constructor returns.
        /// </summary>
        public BelneLia()
        {
            InitializeComponent();
        }
        #endregion

        #region private members
        /// <summary>
        /// Fires every second once OnStart enables it; each tick disables it while running and
        /// re-enables it on every exit path.
        /// </summary>
        private System.Timers.Timer timer_Cruiser;
        /// <summary>
        /// Fires every 300000 ms (five minutes); it is enabled in InitializeComponent, not in
        /// OnStart.
        /// </summary>
        private System.Timers.Timer timer_ScheduledJobPooling;
        /// <summary>
        /// Empty until OnStart reads it from ServiceSettings; every database helper in this class
        /// receives it.
        /// </summary>
        private string dbConnectionString = "";
        #endregion

        #region public Methods

        /// <summary>
        /// Order matters. The connection string must be loaded before anything is logged. The SMS
        /// and e-mail senders run on their own threads so OnStart can return to the service control manager. The
        /// cruiser timer is enabled last, after the status has been written.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            ////get db connection string
            dbConnectionString = ServiceSettings.Default.dbConnectionString;

            ////add new log
            Comm_Service_Log.AddLog(dbConnectionString, "Service starting");

            ////start SMS sender Thread

            Thread oThread_SMS = new Thread(new ThreadStart(this.SMSSenderFunction));
            // The thread runs SMSSenderFunction concurrently; OnStart does not wait for it.
            oThread_SMS.Start();


            // Written as soon as Start returns, before the thread has done any work; the thread
            // logs its own progress separately.
            Comm_Service_Log.AddLog(dbConnectionString, "SMS Sender Thread was started");

            ////start Email sender Thread

            Thread oThread_Email = new Thread(new ThreadStart(this.EmailSenderFunction));
            // Not joined either, so the status update and the timer enable below can happen while
            // both senders are still starting.
            oThread_Email.Start();

            ////update servic status
            Comm_Setting_Traffic.UpdateServiceStatus(dbConnectionString, true);

            ////start the services

            timer_Cruiser.Enabled = true;
        }

        /// <summary>
        /// Thread body for the SMS sender; it passes Program.C and Program.DAccess into SMPPManager
        /// along with the connection string.
        /// </summary>
        private void SMSSenderFunction()
        {
            // Catches everything because an unhandled exception on a worker thread would end the
            // whole service process.
            try
            {
                SMPPManager SMS = new SMPPManager(dbConnectionString, Program.C, Program.DAccess);
                Comm_Service_Log.AddLog(dbConnectionString, "starting SMS Sender Process ");
                SMS.StartSMSSenderProcess();
                // Reached only after StartSMSSenderProcess returns, so this log marks that call's
                // return, not the thread's start.
                Comm_Service_Log.AddLog(dbConnectionString, "SMS Sender Process was started ");

            }
            catch (Exception ex)
            {
                Comm_Service_Log.AddLog(dbConnectionString, "Error occure while starting SMS Sender Process " + ex.Message + ex.StackTrace, true);
            }
        }
        /// <summary>
        /// Thread body for the e-mail sender; it mirrors SMSSenderFunction but SMTPManager takes
        /// only the connection string.
        /// </summary>
        private void EmailSenderFunction()
        {
            // Same catch-all reason as the SMS thread: the failure is logged with the error flag
            // instead of ending the process.
            try
            {
                SMTPManager Email = new SMTPManager(dbConnectionString);
                Comm_Service_Log.AddLog(dbConnectionString, "starting Email Sender Process ");
                Email.StartEmailSenderProcess();
                Comm_Service_Log.AddLog(dbConnectionString, "Email Sender Process was started");
            }
            catch (Exception ex)
            {
                Comm_Service_Log.AddLog(dbConnectionString, "Error occured while starting Email Process" + ex.Message + ex.StackTrace, true);
            }
        }

        /// <summary>
        /// Called from timer_Cruiser_Tick only when the execution time has passed. It reads the
        /// traffic flags and SMS connection, generates reminder and occasion messages, then runs
        /// four loops that create and approve SMS and e-mail jobs. Any exception propagates to the
        /// tick handler, which then skips advancing the execution date.
        /// </summary>
        private void CruiserFunction()
        {            
            //get traffic info
            Comm_Setting_Traffic TrafficManager = Comm_Setting_Traffic.GetInfo(dbConnectionString);
            
            //check if no service is found, return
            if (TrafficManager == null)
                return;

            // May be null when no SMS connection row exists; only its MessageRate is used below.
            Comm_SMS_Connection SMSConnection = Comm_SMS_Connection.GetSMSConnectionInformation(dbConnectionString);

            #region Get Reminders SMSs & Emails

            Comm_Service_Log.AddLog(dbConnectionString, "Getting the Reminiders SMSs & Emails");
            //reminder messages
            var Reminder = new Reminder();
            // The traffic flags and the SMS message rate from the connection row are passed
            // through to message generation. With no SMS connection row the rate is 0: no spacing.
            Reminder.GenerateReminderMessages(dbConnectionString, TrafficManager.EnableSMSTraffic, TrafficManager.EnableEmailTraffic, SMSConnection != null ? SMSConnection.MessageRate : 0);

            // These counts are the number of entries (one per key), not the total number of
            // messages across entries.
            Comm_Service_Log.AddLog(dbConnectionString, " Reminiders SMSs & Emails were generated. SMS Messages Count : "
                                                                                                                                                        + Reminder.ReminderSMSMessages.Count
                                                                                                                                                        +" ,Email Messages Count: "
                                                                                                                                                        +Reminder.ReminderEmailMessages.Count);
            #endregion

            #region Get Occasions SMSs & Emails

            Comm_Service_Log.AddLog(dbConnectionString, "Getting the Occasions SMSs & Emails");
            //occasion messages
            var Occasion = new Occasion();
            // Same inputs as the reminder call, including the fallback rate of 0 when there is no
            // SMS connection row.
            Occasion.GenerateOccasionsMessages(dbConnectionString, TrafficManager.EnableSMSTraffic, TrafficManager.EnableEmailTraffic, SMSConnection != null ? SMSConnection.MessageRate : 0);
            Comm_Service_Log.AddLog(dbConnectionString, " Occasions SMSs & Emails were generated. SMS Messages Count : "
                                                                                                                                                        + Occasion.OccasionsSMSMessages.Count
                                                                                                                                                        + " ,Email Messages Count: "
                                                                                                                                                        + Occasion.OccasionsEmailMessages.Count);
            #endregion

            #region Generating the new Jobs

            #region Reminder SMS

            // One job per entry: the key identifies the reminder and the value is that reminder's
            // message list.
            foreach (var oMessages in Reminder.ReminderSMSMessages)
            {
                //Generate the jobs
                if (TrafficManager.EnableSMSTraffic && oMessages.Value.Count > 0)
                {
                    Comm_Service_Log.AddLog(dbConnectionString, "Generating a new SMS job for reminders- ReminderID:" + oMessages.Key + ", count : " + oMessages.Value.Count());
                    //generate job
                    var newSMSJob = new SMS_Job(dbConnectionString);
                    // The Count > 0 test above guarantees First() has an element. Only the first
                    // message's ScheduledOn is passed as the job time, so messages at 09:00, 09:05
                    // and 09:10 give a job timed 09:00. If that ScheduledOn is null, .Value
                    // throws, ending CruiserFunction here.
                    var IsJobGenerated = newSMSJob.AddNewJob("System", oMessages.Value, true, oMessages.Value.First().ScheduledOn.Value);
                    //approve job
                    if (IsJobGenerated == true)
                    {
                        // newSMSJob.job is read only after AddNewJob returned true.
                        Comm_Service_Log.AddLog(dbConnectionString, "A new SMS job was generated. JobID :" + newSMSJob.job.ID);
                        Comm_Service_Log.AddLog(dbConnectionString, "Approving the new SMS job for reminders");
                        // Approval is attempted only for a job that was added; its result is
                        // logged and not retried here.
                        var Result = newSMSJob.ApproveJob("System");
                        if (Result == true)
                            Comm_Service_Log.AddLog(dbConnectionString, "The new SMS job was approved");
                        else
                            Comm_Service_Log.AddLog(dbConnectionString, "The new job was not approved");
                    }
                    else
                    {
                        Comm_Service_Log.AddLog(dbConnectionString, "System Could not generate a new SMS Job");
                    }


                }


            }
            #endregion

            #region Occasions SMS

            // Same per-entry job flow as the reminder SMS loop, keyed by occasion.
            foreach (var oMessages in Occasion.OccasionsSMSMessages)
            {
                //Generate the jobs
                if (TrafficManager.EnableSMSTraffic && oMessages.Value.Count > 0)
                {
                    Comm_Service_Log.AddLog(dbConnectionString, "Generating a new SMS job for occasions- occasionID:" + oMessages.Key + ", count : " + oMessages.Value.Count());
                    //generate job
                    var newSMSJob = new SMS_Job(dbConnectionString);
                    // The job time again comes from the first message in the entry.
                    var IsJobGenerated = newSMSJob.AddNewJob("System", oMessages.Value, true, oMessages.Value.First().ScheduledOn.Value);
                    //approve job
                    if (IsJobGenerated == true)
                    {
                        Comm_Service_Log.AddLog(dbConnectionString, "A new SMS job was generated. JobID :" + newSMSJob.job.ID);
                        Comm_Service_Log.AddLog(dbConnectionString, "Approving the new SMS job for occasions");
                        var Result = newSMSJob.ApproveJob("System");
                        if (Result == true)
                            Comm_Service_Log.AddLog(dbConnectionString, "The new SMS job was approved");
                        else
                            Comm_Service_Log.AddLog(dbConnectionString, "The new job was not approved");
                    }
                    else
                    {
                        Comm_Service_Log.AddLog(dbConnectionString, "System Could not generate a new SMS Job");
                    }


                }



            }
            #endregion

            #region Reminder Email

            // E-mail jobs follow the same add-then-approve flow but are gated by the e-mail
            // traffic flag.
            foreach (var oMessages in Reminder.ReminderEmailMessages)
            {
                //Generate the jobs
                if (TrafficManager.EnableEmailTraffic && oMessages.Value.Count > 0)
                {
                    Comm_Service_Log.AddLog(dbConnectionString, "Generating a new Email job for reminders. reminder ID: "+oMessages.Key +" count: " +oMessages.Value.Count);

                    //generate job
                    var newEmailJob = new Email_Job(dbConnectionString);
                    // Unlike the SMS overload, no scheduled time is passed for e-mail jobs.
                    var IsJobGenerated = newEmailJob.AddNewJob("System", oMessages.Value);

                    if (IsJobGenerated == true)
                    {
                        Comm_Service_Log.AddLog(dbConnectionString, "Generating a new SMS job for occasions- occasionID:" + oMessages.Key + ", count : " + oMessages.Value.Count());
                        Comm_Service_Log.AddLog(dbConnectionString, "A new Email job was generated. JobID :" + newEmailJob.job.ID);

                        Comm_Service_Log.AddLog(dbConnectionString, "Approving the new Email job for reminders & occasions");
                        var Result = newEmailJob.ApproveJob("System");
                        if (Result == true)
                            Comm_Service_Log.AddLog(dbConnectionString, "The new Email job was approved");
                        else
                            Comm_Service_Log.AddLog(dbConnectionString, "The new Email was not approved");
                    }
                    else
                    {
                        Comm_Service_Log.AddLog(dbConnectionString, "System Could not generate a new Email Job");
                    }

                }



            }
            #endregion

            #region Occasion Email

            // Last of the four loops; a failure in one entry's add or approval is logged and the
            // loop moves on.
            foreach (var oMessages in Occasion.OccasionsEmailMessages)
            {
                //Generate the jobs
                if (TrafficManager.EnableEmailTraffic && oMessages.Value.Count > 0)
                {
                    Comm_Service_Log.AddLog(dbConnectionString, "Generating a new Email job for occasions");

                    //generate job
                    var newEmailJob = new Email_Job(dbConnectionString);
                    // Same two-argument call as the reminder e-mail jobs.
                    var IsJobGenerated = newEmailJob.AddNewJob("System", oMessages.Value);

                    if (IsJobGenerated == true)
                    {
                        Comm_Service_Log.AddLog(dbConnectionString, "A new Email job was generated. JobID :" + newEmailJob.job.ID);
                        Comm_Service_Log.AddLog(dbConnectionString, "Approving the new Email job for occasions");
                        var Result = newEmailJob.ApproveJob("System");
                        if (Result == true)
                            Comm_Service_Log.AddLog(dbConnectionString, "The new Email job was approved");
                        else
                            Comm_Service_Log.AddLog(dbConnectionString, "The new Email was not approved");
                    }
                    else
                    {
                        Comm_Service_Log.AddLog(dbConnectionString, "System Could not generate a new Email Job");
                    }




                }



            }

            #endregion

            #endregion

        }

        /// <summary>
        /// Builds a fresh SMPPManager with the same connection string and Program settings, ends
        /// its session and disconnects. Only then does it store the stopped status. There is no try
        /// block, so if either SMPP call throws, the status update and the stop log are not
        /// reached.
        /// </summary>
        protected override void OnStop()
        {
            //update final pending session

            SMPPManager Manager = new SMPPManager(dbConnectionString, Program.C, Program.DAccess);
            //kill the SMS Session
            Manager.FinalizeSession();
            // Runs after FinalizeSession, so the session is closed before the connection is
            // dropped.
            Manager.DisconnectSMPP();

            #region Update the service status
            // Mirrors the true written in OnStart.
            Comm_Setting_Traffic.UpdateServiceStatus(dbConnectionString, false);

            #endregion

            Comm_Service_Log.AddLog(dbConnectionString, "Service was stopped");
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Every tick clears old logs, then runs CruiserFunction if the stored execution time has
        /// passed.
        /// </summary>
        private void timer_Cruiser_Tick(Object source, ElapsedEventArgs e)
        {
            // Wraps the whole tick so that any failure, including one inside CruiserFunction, is
            // logged and the timer is still re-enabled at the end.
            try
            {
                // Disabled first so no new Elapsed events are raised while this run, which may be
                // long, is in progress.
                timer_Cruiser.Enabled = false;

                #region clear logs

                // Read on every tick, so retention changes in the database apply without a
                // restart.
                var SMSConn = Comm_SMS_Connection.GetSMSConnectionInformation(dbConnectionString);
                var emailConn = Comm_Email_Connection.GetEmailConnectionInfo(dbConnectionString);

                // Service-log retention uses the SMS connection's SMSLogs value and falls back to
                // 3 when there is no SMS row or the value is null.
                Comm_Service_Log.ClearLog(dbConnectionString, SMSConn != null && SMSConn.SMSLogs.HasValue ? SMSConn.SMSLogs.Value : 3);


                // SMS logs are cleared only when an SMS connection row exists.
                if (SMSConn != null)
                    Comm_SMS_Log.ClearLog(dbConnectionString, SMSConn.SMSLogs.HasValue ? SMSConn.SMSLogs.Value : 3);

                // E-mail logs use their own EmailLogs setting, with the same fallback of 3.
                if (emailConn != null)
                    Comm_Email_Log.ClearLog(dbConnectionString, emailConn.EmailLogs.HasValue ? emailConn.EmailLogs.Value : 3);

                #endregion

                #region dividor cruiser body
                Comm_Service_Log.AddLog(dbConnectionString, "Cruiser Timer tick");

                //get traffic info
                Comm_Service_Log.AddLog(dbConnectionString, "Getting the traffic informaiton");
                // Re-read on every tick so an execution time changed in the database takes effect
                // at once.
                Comm_Setting_Traffic TrafficManager = Comm_Setting_Traffic.GetInfo(dbConnectionString);

                //check if no service is found, return
                if (TrafficManager == null)
                {
                    Comm_Service_Log.AddLog(dbConnectionString, "Traffic informaiton was not found");
                    // Re-enabled here because the early return skips the re-enable at the bottom
                    // of the method.
                    timer_Cruiser.Enabled = true;
                    return;
                }

                //build dates
                DateTime ExecutionDate = TrafficManager.ServiceCrusierNextExecution;
                // The test below is a strict comparison with local time: for a stored 08:00, a
                // tick at 08:00:00.5 runs the cruiser and a tick exactly at 08:00 does not.
                Comm_Service_Log.AddLog(dbConnectionString, "ExecutionDate " + ExecutionDate);

                //check for job execution
                if (DateTime.Now > ExecutionDate)
                {

                    Comm_Service_Log.AddLog(dbConnectionString, "Execute the cruiser function ");
                    //execute crusier fucniton
                    CruiserFunction();
                    Comm_Service_Log.AddLog(dbConnectionString, "Finished from executing the cruiser function ");
                    //update next execution date

                    Comm_Setting_Traffic.UpdateNextExecutionDate(dbConnectionString, ExecutionDate.AddDays(1));
                    // The next time is the stored time plus one day, not now plus one day, so the
                    // time of day stays fixed. After an outage it catches up: if the stored value
                    // is 08:00 on day 1 and the service resumes at 10:00 on day 4, successive
                    // ticks run the cruiser for days 1 to 4 and stop once the stored value is
                    // 08:00 on day 5.
                    Comm_Service_Log.AddLog(dbConnectionString, "updateing the next execution date to" + ExecutionDate.AddDays(1));
                }

                #endregion
            }
            catch (Exception ex)
            {
                // If CruiserFunction threw, the execution date was not advanced, so the next tick
                // one second later tries the run again.
                Comm_Service_Log.AddLog(dbConnectionString, "error occured while ServiceTimer_Tick" + ex.Message + ex.StackTrace, true);
            }

            // Shared re-enable for both the normal path and the catch path.
            timer_Cruiser.Enabled = true;

        }

        /// <summary>
        /// Polls SMS jobs, then e-mail jobs, with the timer stopped for the duration of both.
        /// </summary>
        private void timer_ScheduledJobPooling_Tick(Object source, ElapsedEventArgs e)
        {
            this.timer_ScheduledJobPooling.Enabled = false;
            // Each poll has its own try so that an SMS failure still lets the e-mail poll run.
            try
            {
                SMS_Job.ScheduledJobsPooling(dbConnectionString);
            }
            catch (Exception ex)
            {
                Comm_Service_Log.AddLog(dbConnectionString, "Error occured while ScheduledJobPooling " + ex.Message + ex.StackTrace, true);
            }
            try
            {
                Email_Job.ScheduledJobsPooling(dbConnectionString);
            }
            catch (Exception ex)
            {
                Comm_Service_Log.AddLog(dbConnectionString, "Error occured while ScheduledJobPooling " + ex.Message + ex.StackTrace, true);
            }
            // Reached on every path because both polls catch their own exceptions.
            this.timer_ScheduledJobPooling.Enabled = true;
        }

        #endregion

        #region Code entered by the Programmer

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container only on an explicit Dispose, then lets the base
            // service release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.timer_Cruiser = new System.Timers.Timer();
            this.timer_ScheduledJobPooling = new System.Timers.Timer();
            ((System.ComponentModel.ISupportInitialize)(this.timer_Cruiser)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.timer_ScheduledJobPooling)).BeginInit();
            // 
            //cruiser Timer
            // 
            this.timer_Cruiser.Interval = 1000D;
            this.timer_Cruiser.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_Cruiser_Tick);

            this.timer_ScheduledJobPooling.Enabled = true;
            this.timer_ScheduledJobPooling.Interval = 300000D;
            this.timer_ScheduledJobPooling.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_ScheduledJobPooling_Tick);

            // 
            // SyraVio_Service
            // 
            this.ServiceName = "SyraVioService";
            ((System.ComponentModel.ISupportInitialize)(this.timer_Cruiser)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.timer_ScheduledJobPooling)).EndInit();

        }

        #endregion
        #endregion
    }
}
