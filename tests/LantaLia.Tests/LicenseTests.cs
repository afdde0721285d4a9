using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using LantaLia.AppControls;
using LantaLia.UserControls;
using Xunit;
using Resources = LantaLia.Configuration.Properties.Resources;

namespace LantaLia.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void LicensePanelShowsTheMacAndTheTrialAndRefusesATypedCode()
        {
            App.Reset();
            MainForm form = App.Start();
            try
            {
                TreeNode node = form.TreeView.Nodes[3].Nodes[0];
                form.TreeView.SelectedNode = node;
                LicenseCheck panel = (LicenseCheck)((ConfTreeNode)node).Contents;

                TextBox mac = App.Find<TextBox>(panel, "_txMAC");
                string[] machineMacs = NetworkInterface.GetAllNetworkInterfaces()
                    .Select(n => string.Join("-", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")))).ToArray();
                Assert.Contains(mac.Text, machineMacs);
                panel._btnCopyMAC.PerformClick();
                Assert.Equal(mac.Text, Clipboard.GetText());

                // The status label, the node and the title show the same trial text.
                Label status = App.Find<Label>(panel, "_lbConnections");
                int days = InstallationType.TrialPeriodHasExpired();
                Assert.Equal(days > 0 ? string.Format(Resources.TrialVersionDays, days) : Resources.TrialVersionExpired, status.Text);
                Assert.Equal(status.Text, node.Text);
                Assert.EndsWith(" - [" + status.Text + "]", form.Text);

                // Nothing passes the licence check: a typed code leaves Set and the key disabled,
                // and setting it anyway is refused.
                App.Find<TextBox>(panel, "_txSLC").Text = "ABCD-EFGH-IJKL-MNOP";
                App.Call(panel, "Application_Idle", null, EventArgs.Empty);
                Assert.False(panel._btnSetSLC.Enabled);
                Assert.False(App.Find<TextBox>(panel, "_txCLK").Enabled);
                using (MessageBoxAnswer answer = new MessageBoxAnswer("OK"))
                {
                    App.Call(panel, "_setSLC_Click", null, EventArgs.Empty);
                    Assert.Equal(new[] { Resources.InvalidInputCaption }, answer.Captions);
                }
                Assert.Equal(0, InstallationType.InstType);
            }
            finally
            {
                App.Close();
            }
        }

        [Fact]
        public void DriverLogOpensTheNewestLogInNotepad()
        {
            App.Reset();
            string logs = Directory.CreateDirectory(Path.Combine(ConfToolGlobals.ConfigurationPath, "Logs")).FullName;
            File.WriteAllText(Path.Combine(logs, "RenbedorLPR_new.log"), "new");
            File.WriteAllText(Path.Combine(logs, "RenbedorLPR_old.log"), "old");
            File.SetLastWriteTime(Path.Combine(logs, "RenbedorLPR_old.log"), DateTime.Now.AddDays(-1));
            string opened = Recorder.Install("notepad.exe");
            MainForm form = App.Start();
            try
            {
                App.Field<ToolStripItem>(form, "driverLogToolStripMenuItem").PerformClick();
                Assert.True(App.WaitFor(() => File.Exists(opened), 10));
                Assert.Equal(Path.Combine(logs, "RenbedorLPR_new.log"), File.ReadAllText(opened).Trim());
            }
            finally
            {
                App.Close();
            }
        }

        [Fact]
        public void HelpContentsOpensTheHelpFile()
        {
            App.Reset();
            string opened = Recorder.Install("helpviewer");
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Path.Combine(Recorder.Folder, "helpviewer"));
            MainForm form = App.Start();
            try
            {
                App.Field<ToolStripItem>(form, "contentsToolStripMenuItem1").PerformClick();
                Assert.True(App.WaitFor(() => File.Exists(opened), 10));
                Assert.Contains(ConfToolGlobals.HelpFile, File.ReadAllText(opened));
                Assert.True(File.Exists(ConfToolGlobals.HelpFile));
            }
            finally
            {
                App.Close();
            }
        }
    }

    public class ToolsTests
    {
        [Fact]
        public void EventMappingStartsTheToolBesideTheProgramWithThePlugin()
        {
            App.Reset();
            string opened = Recorder.Install("EventMappingTool.exe", Path.GetDirectoryName(typeof(MainForm).Assembly.Location));
            MainForm form = App.Start();
            try
            {
                App.Field<ToolStripItem>(form, "eventMapToolStripButton").PerformClick();
                Assert.True(App.WaitFor(() => File.Exists(opened), 10));
                Assert.Equal("RenbedorLPRPlugin.dll", File.ReadAllText(opened).Trim());
            }
            finally
            {
                App.Close();
            }
        }
    }

    /// <summary>
    /// A program on PATH, or in the folder given, under the name of one the tool starts, that
    /// records its arguments in a file.
    /// </summary>
    internal static class Recorder
    {
        public static string Folder
        {
            get { return Path.GetFullPath("work/programs"); }
        }

        public static string Install(string name, string folder = null)
        {
            Directory.CreateDirectory(Folder);
            string record = Path.Combine(Folder, name + ".args");
            File.Delete(record);
            string program = Path.Combine(folder ?? Folder, name);
            File.WriteAllText(program, "#!/bin/sh\necho \"$@\" > '" + record + ".tmp' && mv '" + record + ".tmp' '" + record + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(Folder + ":"))
                Environment.SetEnvironmentVariable("PATH", Folder + ":" + path);
            return record;
        }
    }
}
