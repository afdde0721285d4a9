using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LantaLia.AppControls;
using Xunit;
using Resources = LantaLia.Configuration.Properties.Resources;

namespace LantaLia.Tests
{
    public class StartTests
    {
        public const string Settings = @"<?xml version=""1.0""?>
<AnalyticsSettings>
  <analytics_server_guid>5d0f6f0e-1111-4a4a-9a9a-000000000001</analytics_server_guid>
  <Servers>
    <Server><image_server_url>http://localhost:9/</image_server_url><image_server_userid>admin</image_server_userid><image_server_password></image_server_password><image_server_authentication>Basic</image_server_authentication></Server>
  </Servers>
  <Connections>
    <Connection name=""Gate""><camera_guid>c1</camera_guid><camera_name>Gate camera</camera_name><camera_location>North</camera_location><threshold>400</threshold><include_alert_image>true</include_alert_image><image_server_url>http://localhost:9/</image_server_url><associated_lists><list name=""Stolen"" /></associated_lists></Connection>
  </Connections>
  <RuleLists>
    <RuleList name=""Stolen""><description>Stolen cars</description><priority>2</priority><rule><object_name type=""equals"">AB123</object_name></rule></RuleList>
  </RuleLists>
</AnalyticsSettings>";

        [Fact]
        public void MainFormShowsTheSettingsUnderTheirGroupsAndTheTrialInItsTitle()
        {
            App.Reset();
            File.WriteAllText(App.SettingsFile, Settings);
            MainForm form = App.Start();
            try
            {
                TreeNodeCollection groups = form.TreeView.Nodes;
                Assert.Equal(new[] { "Servers", "Connections", "Lists", "License" }, groups.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("http://localhost:9/ - [" + Resources.ServerNotConnected + "]", groups[0].Nodes.Cast<TreeNode>().Single().Text);
                Assert.Equal("Gate - Gate camera", groups[1].Nodes.Cast<TreeNode>().Single().Text);
                Assert.Equal("Stolen", groups[2].Nodes.Cast<TreeNode>().Single().Text);
                Assert.Single(groups[3].Nodes);

                string trial = Regex.Escape(Resources.TrialVersionDays).Replace(@"\{0}", @"\d+") + "|" + Regex.Escape(Resources.TrialVersionExpired);
                Assert.Matches("^" + Regex.Escape(ConfToolGlobals.AppTitle) + @" - \[(" + trial + @")\]$", form.Text);

                // Selecting any node, a group node included, shows its panel and throws nothing.
                foreach (TreeNode node in groups.Cast<TreeNode>().SelectMany(g => new[] { g }.Concat(g.Nodes.Cast<TreeNode>())))
                {
                    form.TreeView.SelectedNode = node;
                    Assert.Same(((ConfTreeNode)node).Contents, form.Controls.Find("_splitContainer", true).Cast<SplitContainer>().Single().Panel2.Controls[0]);
                }
            }
            finally
            {
                App.Close();
            }
        }

        [Fact]
        public void ASettingsFileThatIsNoXmlIsReportedAndTheProgramStartsWithoutIt()
        {
            App.Reset();
            File.WriteAllText(App.SettingsFile, "not xml");
            try
            {
                using (MessageBoxAnswer answer = new MessageBoxAnswer("OK"))
                {
                    MainForm form = App.Start();
                    Assert.Single(answer.Captions);
                    Assert.Equal(new[] { 0, 0, 0 }, form.TreeView.Nodes.Cast<TreeNode>().Take(3).Select(n => n.Nodes.Count));
                }
            }
            finally
            {
                App.Close();
            }
        }
    }
}
