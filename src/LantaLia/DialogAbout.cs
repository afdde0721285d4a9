using System.Windows.Forms;

namespace LantaLia
{
    /// <summary>
    /// Help > About: the program's title and version.
    /// </summary>
    public class DialogAbout : Form
    {
        public DialogAbout()
        {
            Label title = new Label();
            title.AutoSize = true;
            title.Location = new System.Drawing.Point(12, 15);
            title.Text = ConfToolGlobals.AppTitle;
            Label version = new Label();
            version.AutoSize = true;
            version.Location = new System.Drawing.Point(12, 40);
            version.Text = "Version " + typeof(DialogAbout).Assembly.GetName().Version;
            Button okButton = new Button();
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(197, 75);
            okButton.Text = "OK";
            AcceptButton = okButton;
            CancelButton = okButton;
            ClientSize = new System.Drawing.Size(284, 110);
            Controls.AddRange(new Control[] { title, version, okButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About " + ConfToolGlobals.AppTitle;
        }
    }
}
