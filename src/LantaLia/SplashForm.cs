using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VideoOS.Common.Utilities.OemResource;

namespace LantaLia
{
    /// <summary>
    /// Shown while MainForm initialises: the splash image of the installation type (trial, demo
    /// or full) from the OEM resource package in the Oem folder beside the program.
    /// </summary>
    public class SplashForm : Form
    {
        public SplashForm()
        {
            string programFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            BackgroundImage = InstallationType.GetSplashImage(new OemResourcePackage(Path.Combine(programFolder, "Oem")));
            if (BackgroundImage != null)
                ClientSize = BackgroundImage.Size;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = ConfToolGlobals.AppTitle;
        }
    }
}
