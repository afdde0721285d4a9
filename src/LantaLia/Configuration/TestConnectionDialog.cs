using System;
using System.Threading;
using System.Windows.Forms;
using LantaLia.AppControls;

namespace LantaLia.Configuration
{
    /// <summary>
    /// Runs the connection tests of one connection on a worker thread and shows each test's
    /// state, and the error of each failed test. Closing the dialog cancels the run: the tests
    /// not yet run end Cancelled.
    /// </summary>
    public class TestConnectionDialog : Form
    {
        private readonly TestDirector _testDirector = new TestDirector();
        private readonly ConnectionTestComposite _tests;

        /// <summary>
        /// Shows one test's state in its row of the list.
        /// </summary>
        private class TestRow : ITestObserver
        {
            private readonly TestConnectionDialog _dialog;
            private readonly ConnectionTest _test;
            private readonly ListViewItem _item;

            public TestRow(TestConnectionDialog dialog, ConnectionTest test)
            {
                _dialog = dialog;
                _test = test;
                _item = dialog._testList.Items.Add(test.TestDescription);
                _item.SubItems.Add("");
                test.Observer = this;
            }

            public void TestStarted()
            {
                _dialog.OnUiThread(delegate { _item.SubItems[1].Text = TestStatus.InProgress.ToString(); });
            }

            public void TestCompleted(TestStatus status)
            {
                _dialog.OnUiThread(delegate
                {
                    _item.SubItems[1].Text = status.ToString();
                    if (status == TestStatus.Failed)
                        _dialog._errors.AddItem(new ListViewItem(_test.TestDescription + ": " + _test.ErrorDescription));
                });
            }
        }

        public TestConnectionDialog(DataStorage.ConnectionInfo connectionInfo)
        {
            InitializeComponent();
            Text = "Test Connection Settings - " + connectionInfo.Name;
            _tests = new ConnectionTestComposite(connectionInfo, null);
            _tests.AddTest(new TestStartStopService(connectionInfo, _testDirector));
            _tests.AddTest(new TestRenbedorSetupFile(connectionInfo, _testDirector));
            _tests.AddTest(new TransactTests(connectionInfo, _testDirector));
            foreach (ConnectionTest test in _testDirector.TestCases)
                new TestRow(this, test);
        }

        private void OnUiThread(MethodInvoker action)
        {
            try
            {
                if (!IsDisposed)
                    Invoke(action);
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private void RunTests()
        {
            _tests.ExecuteTest(TestStatus.Succeeded);
            OnUiThread(delegate { _closeButton.Text = "Close"; });
        }

        private void TestConnectionDialog_Shown(object sender, EventArgs e)
        {
            Thread thread = new Thread(RunTests);
            thread.IsBackground = true;
            thread.Start();
        }

        private void TestConnectionDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            _testDirector.Cancel();
        }

        #region Component code
        private ListView _testList;
        private ErrorListBox _errors;
        private Button _closeButton;

        private void InitializeComponent()
        {
            this._testList = new ListView();
            this._errors = new ErrorListBox();
            this._closeButton = new Button();
            this.SuspendLayout();
            // 
            // _testList
            // 
            this._testList.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._testList.Columns.Add("Test", 330);
            this._testList.Columns.Add("Result", 110);
            this._testList.FullRowSelect = true;
            this._testList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this._testList.Location = new System.Drawing.Point(12, 12);
            this._testList.Name = "_testList";
            this._testList.Size = new System.Drawing.Size(460, 120);
            this._testList.TabIndex = 0;
            this._testList.View = View.Details;
            // 
            // _errors
            // 
            this._errors.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._errors.DrawMode = DrawMode.OwnerDrawVariable;
            this._errors.Location = new System.Drawing.Point(12, 140);
            this._errors.Name = "_errors";
            this._errors.Size = new System.Drawing.Size(460, 150);
            this._errors.TabIndex = 1;
            // 
            // _closeButton
            // 
            this._closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._closeButton.DialogResult = DialogResult.Cancel;
            this._closeButton.Location = new System.Drawing.Point(397, 300);
            this._closeButton.Name = "_closeButton";
            this._closeButton.Size = new System.Drawing.Size(75, 23);
            this._closeButton.TabIndex = 2;
            this._closeButton.Text = "Cancel";
            // 
            // TestConnectionDialog
            // 
            this.AcceptButton = this._closeButton;
            this.CancelButton = this._closeButton;
            this.ClientSize = new System.Drawing.Size(484, 335);
            this.Controls.Add(this._testList);
            this.Controls.Add(this._errors);
            this.Controls.Add(this._closeButton);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Name = "TestConnectionDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Shown += new EventHandler(this.TestConnectionDialog_Shown);
            this.FormClosed += new FormClosedEventHandler(this.TestConnectionDialog_FormClosed);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
