using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using LantaLia.AppControls;
using LantaLia.UserControls;
using Xunit;
using Resources = LantaLia.Configuration.Properties.Resources;

namespace LantaLia.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void AConnectionOnTheStandInServerListsItsCamerasAndTransactSources()
        {
            using (StandInServer server = new StandInServer())
            {
                App.Reset();
                MainForm form = App.Start();
                try
                {
                    DataStorage.GetInstance().AddServer(server.Url, StandInServer.User, StandInServer.Password, VideoOS.Sdk.SystemInformation.AuthenticationType.Basic);
                    form.ConfigurationAddConnection_Click(null, null);
                    TreeNode node = form.TreeView.SelectedNode;
                    RenbedorConnections panel = (RenbedorConnections)((ConfTreeNode)node).Contents;
                    Assert.Equal(Resources.UntitledConnection + " - " + Resources.NoCameraSelected, node.Text);

                    App.Find<ComboBox>(panel, "_server").SelectedIndex = 1;
                    ComboBox cameras = App.Find<ComboBox>(panel, "_cameraSelect");
                    Assert.Equal(new[] { Resources.NoCameraSelected, "Gate camera", "Exit camera", "Parking camera" }, cameras.Items.Cast<object>().Select(c => c.ToString()));
                    ComboBox sources = App.Find<ComboBox>(panel, "_transactPort");
                    DataStorage.TransactSourceInfo source = sources.Items.OfType<DataStorage.TransactSourceInfo>().Single();
                    Assert.Equal(new[] { "LPR Gate", server.TransactPort }, new[] { source.Name, source.Port });

                    cameras.SelectedIndex = 1;
                    sources.SelectedItem = source;
                    Assert.Equal(Resources.UntitledConnection + " - Gate camera", node.Text);
                    Assert.Same(source, panel.ConnectionInfo.TransactSource);

                    // Refresh saves a still of the camera and shows it; Configuration... gives
                    // the connection its settings file from the defaults and starts the editor.
                    App.Find<Button>(panel, "_refresh").PerformClick();
                    Assert.True(File.Exists(Path.Combine(ConfToolGlobals.ConfigurationPath, Resources.UntitledConnection + ".jpg")));
                    Assert.NotNull(App.Find<PictureBox>(panel, "_imageview").Image);
                    App.Find<Button>(panel, "_specificConf").PerformClick();
                    Assert.Equal(File.ReadAllText("defaults.txt"), File.ReadAllText(Path.Combine(ConfToolGlobals.ConfigurationPath, Resources.UntitledConnection + ".txt")));

                    // The Transact service refuses a token that is not derived from its id.
                    TransactAdminWebServiceClient client = new TransactAdminWebServiceClient(new BasicHttpBinding(), new EndpointAddress(server.AdminUrl));
                    Assert.NotEqual(Guid.Empty, client.GetId());
                    Assert.ThrowsAny<FaultException>(() => client.GetProviders(Convert.ToBase64String(Guid.NewGuid().ToByteArray())));
                    client.Abort();
                }
                finally
                {
                    App.Close();
                }
            }
        }

        [Fact]
        public void ANewConnectionLicenceKeyDeactivatesTheConnectionsBeyondTheAllowedCount()
        {
            App.Reset();
            File.WriteAllText(App.SettingsFile, @"<AnalyticsSettings><Servers /><Connections>
                <Connection name=""Gate"" /><Connection name=""Exit"" /></Connections></AnalyticsSettings>");
            MainForm form = App.Start();
            try
            {
                TreeNode license = form.TreeView.Nodes[3].Nodes[0];
                form.TreeView.SelectedNode = license;
                LicenseCheck panel = (LicenseCheck)((ConfTreeNode)license).Contents;
                App.Find<TextBox>(panel, "_txCLK").Text = "KEY-" + Guid.NewGuid();
                App.Call(panel, "Application_Idle", null, EventArgs.Empty);
                using (MessageBoxAnswer answer = new MessageBoxAnswer("Yes"))
                {
                    panel._btnSetCLK.PerformClick();
                    Assert.Equal(new[] { Resources.LessAllowedConnectionsCaption }, answer.Captions);
                }

                DataStorage store = DataStorage.GetInstance();
                Assert.Equal(new[] { true, false }, new[] { store.FindConnection("Gate").Active, store.FindConnection("Exit").Active });
                TreeNode exit = form.TreeView.Nodes[1].Nodes[1];
                Assert.Equal(ConfTreeNode.DisabledConnectionImage, exit.ImageIndex);
            }
            finally
            {
                App.Close();
            }
        }
    }
}
