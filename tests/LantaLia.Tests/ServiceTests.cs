using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Resources = LantaLia.Configuration.Properties.Resources;

namespace LantaLia.Tests
{
    public class ServiceTests
    {
        private static string ServiceEntry
        {
            get { return Path.Combine(App.ServicesFolder, ConfToolGlobals.ServiceName); }
        }

        private static string State()
        {
            return File.ReadAllLines(ServiceEntry)[0];
        }

        private static bool[] Commands(MainForm form)
        {
            string[] names = { "startServiceToolStripMenuItem", "stopServiceToolStripMenuItem", "restartServiceToolStripMenuItem",
                               "startServerToolStripButton", "stopServerToolStripButton", "restartServerToolStripButton" };
            bool[] enabled = new bool[names.Length];
            for (int i = 0; i < names.Length; i++)
                enabled[i] = App.Field<ToolStripItem>(form, names[i]).Enabled;
            return enabled;
        }

        private static bool StatusShows(MainForm form, string status)
        {
            return App.WaitFor(() => App.Field<ToolStripStatusLabel>(form, "_serverStatus").Text == "Server: " + status, 10);
        }

        [Fact]
        public void StartStopAndRestartChangeTheServiceAndTheStatusBar()
        {
            App.Reset();
            File.WriteAllText(ServiceEntry, "Stopped\n");
            MainForm form = App.Start();
            try
            {
                Assert.True(StatusShows(form, Resources.ServerStatusStopped));
                Assert.Equal(new[] { true, false, false, true, false, false }, Commands(form));

                App.Field<ToolStripItem>(form, "startServiceToolStripMenuItem").PerformClick();
                Assert.Equal("Running", State());
                Assert.True(StatusShows(form, Resources.ServerStatusRunning));
                Assert.Equal(new[] { false, true, true, false, true, true }, Commands(form));

                // A save marks the running service for a restart until it is restarted.
                form.SaveConfigurationFile();
                Assert.True(StatusShows(form, Resources.ServerStatusNeedsRestart));
                App.Field<ToolStripItem>(form, "restartServerToolStripButton").PerformClick();
                Assert.Equal("Running", State());
                Assert.True(StatusShows(form, Resources.ServerStatusRunning));

                App.Field<ToolStripItem>(form, "stopServerToolStripButton").PerformClick();
                Assert.Equal("Stopped", State());
                Assert.True(StatusShows(form, Resources.ServerStatusStopped));
            }
            finally
            {
                App.Close();
            }
        }

        [Fact]
        public void ExitWithUnsavedChangesSavesAndThenStartsTheService()
        {
            App.Reset();
            File.WriteAllText(ServiceEntry, "Stopped\n");
            MainForm form = App.Start();
            try
            {
                form.ConfigurationAddList_Click(null, null);
                using (MessageBoxAnswer answer = new MessageBoxAnswer("Yes"))
                {
                    App.Field<ToolStripItem>(form, "exitToolStripMenuItem").PerformClick();
                    Assert.Equal(new[] { Resources.SaveChangesDlgCaption, Resources.RestartServiceDlgCaption }, answer.Captions);
                }
                Assert.True(form.IsDisposed);
                Assert.Contains("<RuleList name=\"" + Resources.UntitledList + "\"", File.ReadAllText(App.SettingsFile));
                Assert.Equal("Running", State());
            }
            finally
            {
                App.Close();
            }
        }

        [Fact]
        public void ClosingTheWindowWhileAPollWaitsForItEndsThePollThread()
        {
            App.Reset();
            File.WriteAllText(ServiceEntry, "Running\n");
            MainForm form = App.Start();
            Thread poll = App.Field<Thread>(form, "_serviceUpdateThread");
            // No messages are pumped meanwhile, so the poll thread waits in Invoke as the window
            // closes and aborts it.
            Thread.Sleep(1000);
            App.Close();
            Assert.True(poll.Join(5000));
        }

        [Fact]
        public void AServiceThatIsNotInstalledDisablesEveryServiceCommand()
        {
            App.Reset();
            MainForm form = App.Start();
            try
            {
                Assert.True(StatusShows(form, Resources.ServerStatusNotInstalled));
                Assert.Equal(new bool[6], Commands(form));
            }
            finally
            {
                App.Close();
            }
        }
    }
}
