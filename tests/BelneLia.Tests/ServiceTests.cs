/*
 * Checks that starting the service writes its start lines and sets ServiceStatus to True, and that
 * stopping it logs the stop, sets the flag to False and sends exactly one SMPP unbind. It also
 * checks that FrmConfig keeps the typed name only when its button is clicked.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;
using static BelneLia.Tests.Setup;

namespace BelneLia.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void StartLogsAndTicksThenStopUnbindsAndMarksTheServiceStopped()
        {
            ResetDatabase();
            // The output file keeps lines from earlier runs, so the unbinds already there are
            // counted first, and exactly one more is expected after the stop.
            int unbinds = Regex.Matches(StandInOutput(), "SMPP unbind").Count;
            using (var service = new RunningService())
            {
                WaitUntil(() => Column("SELECT Message FROM Comm_Service_Log").Contains("Cruiser Timer tick"), "a cruiser tick");
                WaitUntil(() => Column("SELECT Message FROM Comm_Service_Log").Contains("Email Sender Process was started"), "the e-mail sender");
                var log = Column("SELECT Message FROM Comm_Service_Log");
                // The expected strings keep their trailing spaces, because they must match the
                // logged messages exactly.
                Assert.Subset(log.ToHashSet(), new[] { "Service starting", "SMS Sender Thread was started", "SMS Sender Process was started ", "starting Email Sender Process " }.ToHashSet());
                Assert.Equal("True", Value("SELECT ServiceStatus FROM Comm_Setting_Traffic"));

                service.Stop();
            }
            Assert.Equal("False", Value("SELECT ServiceStatus FROM Comm_Setting_Traffic"));
            Assert.Contains("Service was stopped", Column("SELECT Message FROM Comm_Service_Log"));
            Assert.Equal(unbinds + 1, Regex.Matches(StandInOutput(), "SMPP unbind").Count);
        }

        [Fact]
        public void FrmConfigKeepsTheNameOnlyWhenOkIsClicked()
        {
            using (var form = new FrmConfig())
            {
                form.Show();
                form.txtServiceName.Text = "SyraVioService";
                // The form has a single Button, so Single() finds it, and clicking it stores the
                // typed text in serviceName.
                form.Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal("SyraVioService", form.serviceName);
            }
            using (var form = new FrmConfig())
            {
                form.Show();
                form.txtServiceName.Text = "SyraVioService";
                // Closing without the click leaves serviceName as the empty string.
                form.Close();
                Assert.Equal("", form.serviceName);
            }
        }
    }
}
