using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LantaLia.AppControls;
using LantaLia.Configuration;
using Xunit;
using Resources = LantaLia.Configuration.Properties.Resources;

namespace LantaLia.Tests
{
    public class TestDialogTests
    {
        private static readonly string[] Tests = { Resources.TestStartStopService, Resources.TestRenbedorSetupFile,
            Resources.TestTransactConnection, Resources.TestTransactionProvider, Resources.TestTransactSendData };

        /// <summary>
        /// Starts the tool with the LPR service installed and stopped and one connection "Gate" on
        /// the stand-in server, with its settings file, then runs Tools > Test Connection Settings
        /// on it once the stand-in server is disposed or not, and returns the dialog's rows and
        /// errors when the run is over.
        /// </summary>
        private static string[][] RunTests(bool stopServer, List<string> errors)
        {
            App.Reset();
            File.WriteAllText(Path.Combine(App.ServicesFolder, ConfToolGlobals.ServiceName), "Stopped\n");
            File.WriteAllText(Path.Combine(ConfToolGlobals.ConfigurationPath, "Gate.txt"), "");
            string[][] rows = null;
            using (StandInServer server = new StandInServer())
            {
                DataStorage.ServerInfo serverInfo = DataStorage.GetInstance().AddServer(server.Url, StandInServer.User, StandInServer.Password, VideoOS.Sdk.SystemInformation.AuthenticationType.Basic);
                MainForm form = App.Start();
                try
                {
                    form.ConfigurationAddConnection_Click(null, null);
                    DataStorage.ConnectionInfo gate = ((UserControls.RenbedorConnections)((ConfTreeNode)form.TreeView.SelectedNode).Contents).ConnectionInfo;
                    gate.Name = "Gate";
                    gate.ServerInfo = serverInfo;
                    gate.CameraInfo = serverInfo.CameraInfos[0];
                    gate.TransactSource = serverInfo.TransactSources.Single();
                    if (stopServer)
                        server.Dispose();

                    Timer watch = new Timer();
                    watch.Interval = 200;
                    watch.Tick += delegate
                    {
                        foreach (TestConnectionDialog dialog in Application.OpenForms.OfType<TestConnectionDialog>().ToList())
                        {
                            if (App.Find<Button>(dialog, "_closeButton").Text != "Close")
                                continue;
                            rows = App.Find<ListView>(dialog, "_testList").Items.Cast<ListViewItem>().Select(i => new[] { i.Text, i.SubItems[1].Text }).ToArray();
                            errors.AddRange(App.Find<ErrorListBox>(dialog, "_errors").Items.Cast<ListViewItem>().Select(i => i.Text));
                            dialog.Close();
                        }
                    };
                    watch.Start();
                    App.Field<ToolStripItem>(form, "testConnectionToolStripMenuItem").PerformClick();
                    watch.Dispose();
                }
                finally
                {
                    App.Close();
                }
            }
            return rows;
        }

        [Fact]
        public void AllFiveTestsSucceedAgainstTheStandIns()
        {
            List<string> errors = new List<string>();
            string[][] rows = RunTests(false, errors);
            Assert.Equal(Tests.Select(t => new[] { t, TestStatus.Succeeded.ToString() }), rows);
            Assert.Empty(errors);
            Assert.Equal("Stopped", File.ReadAllLines(Path.Combine(App.ServicesFolder, ConfToolGlobals.ServiceName))[0]);
        }

        [Fact]
        public void WithoutTheTransactServiceTheConnectionTestFailsAndTheNextTwoAreSkipped()
        {
            List<string> errors = new List<string>();
            string[][] rows = RunTests(true, errors);
            Assert.Equal(new[] { "Succeeded", "Succeeded", "Failed", "Skipped", "Skipped" }, rows.Select(r => r[1]));
            string port = DataStorage.GetInstance().FindConnection("Gate").TransactSource.Port;
            Assert.Equal(new[] { Resources.TestTransactConnection + ": " + string.Format(Resources.TestTransactConnectionFailed, port) }, errors);
        }

        [Fact]
        public void AProviderCheckThatThrowsFailsTheTestAndClosesTheClient()
        {
            // A Tcp Xml source whose host is no host name makes the check throw.
            using (StandInServer server = new StandInServer("gate host"))
            {
                DataStorage.ServerInfo serverInfo = new DataStorage.ServerInfo(server.Url, StandInServer.User, StandInServer.Password, VideoOS.Sdk.SystemInformation.AuthenticationType.Basic);
                serverInfo.ConnectAndUpdate();
                DataStorage.ConnectionInfo gate = new DataStorage.ConnectionInfo("Gate", true, "", "400", false, new System.Collections.ArrayList(), null, serverInfo, serverInfo.TransactSources.Single());
                TestTransactProvider provider = new TestTransactProvider(gate, new TestDirector());
                Assert.Equal(TestStatus.Failed, provider.ExecuteTest(TestStatus.Succeeded));
                Assert.Equal(System.ServiceModel.CommunicationState.Closed, App.Field<TransactAdminWebServiceClient>(provider, "_webServiceClient").State);
            }
        }

        [Fact]
        public void AfterAFailureTheTransactTestsWithNoPortAreSkipped()
        {
            DataStorage.ServerInfo serverInfo = new DataStorage.ServerInfo("http://localhost:9/", "", "", VideoOS.Sdk.SystemInformation.AuthenticationType.Basic);
            DataStorage.ConnectionInfo gate = new DataStorage.ConnectionInfo("Gate", true, "", "400", false, new System.Collections.ArrayList(), null, serverInfo, new DataStorage.TransactSourceInfo("LPR Gate", Guid.NewGuid().ToString(), ""));
            TestDirector director = new TestDirector();
            new TransactTests(gate, director).ExecuteTest(TestStatus.Succeeded);
            Assert.Equal(new[] { TestStatus.Failed, TestStatus.Skipped, TestStatus.Skipped }, director.TestCases.Select(t => t.Status).ToArray());
        }

        /// <summary>
        /// A test whose work is given as a function, recording whether it was finalized.
        /// </summary>
        private class Probe : ConnectionTest
        {
            private readonly Func<TestStatus, TestStatus> _work;
            public bool Finalized;

            public Probe(TestDirector director, Func<TestStatus, TestStatus> work) : base(null, director)
            {
                _work = work;
                director.RegisterTestCase(this);
            }

            public override string TestDescription { get { return "probe"; } }

            protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
            {
                return _work(resultFromPrevious);
            }

            public override void FinalizeTest()
            {
                Finalized = true;
            }
        }

        [Fact]
        public void ATestThatThrowsFailsWithItsMessageIsFinalizedAndTheNextSeesTheFailure()
        {
            TestDirector director = new TestDirector();
            ConnectionTestComposite tests = new ConnectionTestComposite(null, null);
            Probe throwing = new Probe(director, previous => { throw new FormatException("bad port"); });
            TestStatus seen = TestStatus.InProgress;
            Probe next = new Probe(director, previous => { seen = previous; return TestStatus.Skipped; });
            tests.AddTest(throwing);
            tests.AddTest(next);

            Assert.Equal(TestStatus.Skipped, tests.ExecuteTest(TestStatus.Succeeded));
            Assert.Equal(new object[] { TestStatus.Failed, "bad port", true, TestStatus.Failed }, new object[] { throwing.Status, throwing.ErrorDescription, throwing.Finalized, seen });
            Assert.Equal(new ConnectionTest[] { throwing, next }, director.TestCases);

            // Once the run is cancelled, the tests not yet run end Cancelled without running.
            director.Cancel();
            next.Finalized = false;
            Assert.Equal(TestStatus.Cancelled, tests.ExecuteTest(TestStatus.Succeeded));
            Assert.False(next.Finalized);
        }
    }
}
