using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LantaLia.AppControls;
using LantaLia.UserControls;
using Xunit;
using Resources = LantaLia.Configuration.Properties.Resources;

namespace LantaLia.Tests
{
    public class ListTests
    {
        [Fact]
        public void SaveAndReloadKeepEveryField()
        {
            App.Reset();
            MainForm form = App.Start();
            DataStorage store = DataStorage.GetInstance();
            DataStorage.ServerInfo server = store.AddServer("http://localhost:9/", "operator", "p@ss wörd", VideoOS.Sdk.SystemInformation.AuthenticationType.Windows);
            DataStorage.ListInfo list = store.AddList("Stolen", "Stolen cars", "3", new ArrayList { new DataStorage.RuleInfo("AB123", "", "", "") });
            DataStorage.CameraInfo camera = new DataStorage.CameraInfo("Gate camera", "c1");
            DataStorage.TransactSourceInfo source = new DataStorage.TransactSourceInfo("LPR Gate", "7a1c1c57-0000-4000-8000-000000000001", "9100");
            store.AddConnection("Gate", true, "North", "400", true, new ArrayList { "Stolen" }, camera, server, source);
            store.AddConnection("Exit", false, "South", "600", false, new ArrayList(), null, null, null);
            form.SaveConfigurationFile();
            App.Close();

            App.Start();
            try
            {
                store = DataStorage.GetInstance();
                DataStorage.ServerInfo s = store.FindServer("http://localhost:9/");
                Assert.Equal(new object[] { "operator", "p@ss wörd", VideoOS.Sdk.SystemInformation.AuthenticationType.Windows }, new object[] { s.User, s.Password, s.Authentication });
                DataStorage.ConnectionInfo gate = store.FindConnection("Gate");
                Assert.Equal(new object[] { true, "North", "400", true, "Stolen", "c1", "Gate camera", s, source },
                    new object[] { gate.Active, gate.Location, gate.Threshold, gate.IncludeAlertImage, gate.RuleLists.Cast<string>().Single(), gate.CameraInfo.Id, gate.CameraInfo.Name, gate.ServerInfo, gate.TransactSource });
                DataStorage.ConnectionInfo exit = store.FindConnection("Exit");
                Assert.Equal(new object[] { false, "South", "600", false }, new object[] { exit.Active, exit.Location, exit.Threshold, exit.IncludeAlertImage });
                DataStorage.ListInfo l = store.FindList("Stolen");
                Assert.Equal(new[] { "Stolen cars", "3", "AB123" }, new[] { l.Description, l.Priority, l.Rules.Cast<DataStorage.RuleInfo>().Single().ObjectName });
                Assert.DoesNotContain("p@ss", File.ReadAllText(App.SettingsFile));
            }
            finally
            {
                App.Close();
            }
        }

        [Fact]
        public void ListItemsAreInsertedImportedWithoutDuplicatesAndDeleted()
        {
            App.Reset();
            MainForm form = App.Start();
            try
            {
                form.ConfigurationAddList_Click(null, null);
                Lists panel = (Lists)((ConfTreeNode)form.TreeView.SelectedNode).Contents;
                Assert.Equal(Resources.UntitledList, form.TreeView.SelectedNode.Text);
                panel._listName.Text = "Wanted";
                Assert.Equal("Wanted", form.TreeView.SelectedNode.Text);

                TextBox item = App.Find<TextBox>(panel, "_addItemText");
                Button insert = App.Find<Button>(panel, "_insertItem");
                item.Text = "AB123";
                insert.PerformClick();
                item.Text = "AB123";
                insert.PerformClick();
                string import = Path.Combine(ConfToolGlobals.ConfigurationPath, "import.txt");
                File.WriteAllLines(import, new[] { "CD456", "", "AB123", "EF789", "CD456" });
                App.Call(panel, "AddToListItem", import);
                ListBox items = App.Find<ListBox>(panel, "_listItems");
                Assert.Equal(new[] { "AB123", "CD456", "EF789" }, items.Items.Cast<string>());

                items.SelectedItem = "CD456";
                App.Find<Button>(panel, "_deleteButton").PerformClick();
                Assert.Equal(new[] { "AB123", "EF789" }, DataStorage.GetInstance().FindList("Wanted").Rules.Cast<DataStorage.RuleInfo>().Select(r => r.ObjectName));

                // An empty or duplicate name is refused with a message.
                form.ConfigurationAddList_Click(null, null);
                Lists second = (Lists)((ConfTreeNode)form.TreeView.SelectedNode).Contents;
                using (MessageBoxAnswer answer = new MessageBoxAnswer("OK"))
                {
                    second._listName.Text = "Wanted";
                    Assert.False(second.ValidateInput());
                    second._listName.Text = " ";
                    Assert.False(second.ValidateInput());
                    Assert.Equal(new[] { Resources.InvalidInputCaption, Resources.InvalidInputCaption }, answer.Captions);
                }
                second._listName.Text = "Other";
            }
            finally
            {
                App.Close();
            }
        }

        [Fact]
        public void DeletingANodeRemovesItsEntryAndGroupsStay()
        {
            App.Reset();
            MainForm form = App.Start();
            try
            {
                form.ConfigurationAddServer_Click(null, null);
                form.TreeView.Focus();
                using (new MessageBoxAnswer("Yes"))
                    form.EditDelete_Click(null, null);
                Assert.Empty(DataStorage.GetInstance().Servers);
                Assert.Empty(form.TreeView.Nodes[0].Nodes);

                form.TreeView.SelectedNode = form.TreeView.Nodes[0];
                form.TreeView.Focus();
                form.EditDelete_Click(null, null);
                Assert.Equal(4, form.TreeView.Nodes.Count);
            }
            finally
            {
                App.Close();
            }
        }

        [Fact]
        public void EditCutAndPasteMoveTextBetweenTwoFields()
        {
            App.Reset();
            MainForm form = App.Start();
            try
            {
                form.ConfigurationAddList_Click(null, null);
                Lists panel = (Lists)((ConfTreeNode)form.TreeView.SelectedNode).Contents;
                TextBox item = App.Find<TextBox>(panel, "_addItemText");
                item.Text = "XY999";
                item.Focus();
                item.SelectAll();
                ((ToolStripMenuItem)App.Field<ToolStripMenuItem>(form, "cutToolStripMenuItem")).PerformClick();
                panel._listDescription.Focus();
                ((ToolStripMenuItem)App.Field<ToolStripMenuItem>(form, "pasteToolStripMenuItem")).PerformClick();
                Assert.Equal(new[] { "", "XY999" }, new[] { item.Text, panel._listDescription.Text });
            }
            finally
            {
                App.Close();
            }
        }
    }
}
