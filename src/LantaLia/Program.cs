using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;


namespace LantaLia
{
	static class Program
	{
        // Adds the iPIX folder to the DLL search path.
        [DllImport("kernel32.dll", SetLastError = true)]
	    [return: MarshalAs(UnmanagedType.Bool)]
	    static extern bool SetDllDirectory(string lpPathName);

        private static SplashForm _splashForm;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
		static void Main()
		{
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Lets native libraries in the iPIX folder beside the executable be found regardless
            // of the working directory.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetDllDirectory(Path.Combine(path, "iPIX"));

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

            // Globals such as registry key names must be ready before the splash and main form
            // read licence data.
            ConfToolGlobals.InitializeValues();

            // Show a splash screen while the MainForm is initialising
            _splashForm = new SplashForm();
            _splashForm.Show();

            // Close the _splashForm when the MainForm is initialised
            MainForm.InitializedEvent += mainForm_InitializedEvent;
            // Create the MainForm
            MainForm mainformObj = MainForm.GetInstance();
            // Refreshes the title bar whenever the message loop is idle, so the trial days and
            // status stay current.
            Application.Idle += Application_Idle;
            Application.Run(mainformObj);
        }

        /// <summary>
        /// Subscribed before GetInstance so the event cannot fire before the splash screen is
        /// listening.
        /// </summary>
        static void mainForm_InitializedEvent()
        {
            _splashForm.Close();
        }

        static void Application_Idle(object sender, EventArgs e)
        {
            if (MainForm.GetInstance() != null)
            {
                MainForm.GetInstance().UpdateTitlebar(false);
            }
        }
    }
}
