using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LantaLia.Tests
{
    /// <summary>
    /// Starts the program the way Program.Main does, on the settings folder of the test
    /// configuration (work/config beside the tests), and closes it again between tests.
    /// </summary>
    internal static class App
    {
        private static readonly List<Action> RegistryRestores = new List<Action>();

        static App()
        {
            MainForm.InitializedEvent += delegate { };
            // What the program writes to the registry is put back by Close: the connection
            // licence key, and the settings editor's key. The licence checker's installation
            // date stays, so the trial goes on from it.
            ConfToolGlobals.InitializeValues();
            Remember(Registry.LocalMachine, ConfToolGlobals.RegistryKeyPlugin, false, ConfToolGlobals.CLKKey);
            Remember(Registry.CurrentUser, ConfToolGlobals.IntradaRegKey, true, "Use image", "User defined");
        }

        private static void Remember(RegistryKey hive, string path, bool ownsKey, params string[] names)
        {
            object[] values;
            using (RegistryKey key = hive.OpenSubKey(path))
            {
                if (key == null && ownsKey)
                {
                    // The outermost of its folders that is missing too goes with it.
                    string absent = path;
                    for (int cut; (cut = absent.LastIndexOf('\\')) > 0 && !Exists(hive, absent.Substring(0, cut)); )
                        absent = absent.Substring(0, cut);
                    RegistryRestores.Add(() => hive.DeleteSubKeyTree(absent, false));
                    return;
                }
                values = names.Select(n => key == null ? null : key.GetValue(n)).ToArray();
            }
            RegistryRestores.Add(delegate
            {
                using (RegistryKey key = hive.OpenSubKey(path, true))
                    for (int i = 0; key != null && i < names.Length; i++)
                        if (values[i] == null)
                            key.DeleteValue(names[i], false);
                        else
                            key.SetValue(names[i], values[i]);
            });
        }

        /// <summary>
        /// Closes the running MainForm, forgets the stored data and empties the settings folders.
        /// Services are looked up in an empty folder unless the test registers one.
        /// </summary>
        public static void Reset()
        {
            Close();
            ConfToolGlobals.InitializeValues();
            foreach (string folder in new[] { ConfToolGlobals.ConfigurationPath, ConfToolGlobals.ServerConfigurationPath, ServicesFolder })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
            Environment.SetEnvironmentVariable("LANTALIA_SERVICES", ServicesFolder);
            SetStatic(typeof(DataStorage), "_instance", null);
            // One program has one MainForm: the handlers of the closed ones go with them.
            SetStatic(typeof(UserControls.LicenseCheck), "CLKChangedEvent", null);
            SetStatic(typeof(UserControls.RenbedorConnections), "IntradaUpdatedEvent", null);
        }

        private static bool Exists(RegistryKey hive, string path)
        {
            using (RegistryKey key = hive.OpenSubKey(path))
                return key != null;
        }

        public static string ServicesFolder
        {
            get { return Path.GetFullPath("work/services"); }
        }

        public static string SettingsFile
        {
            get { return Path.Combine(ConfToolGlobals.ConfigurationPath, ConfToolGlobals.ConfigurationFile); }
        }

        public static MainForm Start()
        {
            MainForm form = MainForm.GetInstance();
            form.Show();
            Application.DoEvents();
            form.UpdateTitlebar(false);
            return form;
        }

        /// <summary>
        /// Closes MainForm as the user would after saving, so nothing is asked, and puts back the
        /// registry values that the program writes.
        /// </summary>
        public static void Close()
        {
            RegistryRestores.ForEach(restore => restore());
            MainForm form = (MainForm)GetStatic(typeof(MainForm), "_instance");
            if (form == null)
                return;
            DataStorage.GetInstance().Updated = false;
            form.ServerNeedsRestart = false;
            form.Close();
            form.Dispose();
            SetStatic(typeof(MainForm), "_instance", null);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Waits, letting the message loop run, until the condition holds or the time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }

        private static object GetStatic(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        private static void SetStatic(Type type, string name, object value)
        {
            type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }
    }

    /// <summary>
    /// Answers every modal message box that opens while it is alive by clicking the named button,
    /// and records the captions it saw.
    /// </summary>
    internal sealed class MessageBoxAnswer : IDisposable
    {
        private readonly Timer _timer = new Timer();
        private readonly string _button;
        public readonly List<string> Captions = new List<string>();

        public MessageBoxAnswer(string button)
        {
            _button = button;
            _timer.Interval = 100;
            _timer.Tick += delegate { Answer(); };
            _timer.Start();
        }

        private void Answer()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name == "MessageBoxForm").ToList())
            {
                Captions.Add(box.Text);
                Button button = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == _button);
                if (button != null)
                    button.PerformClick();
                else
                    box.Close();
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}

namespace LantaLia.Tests
{
    /// <summary>
    /// The stand-in video server on free ports with the sample data: this machine's name, unless
    /// another is given, as the Tcp Xml source's host, and a free port for the Transact service
    /// and for the transact source.
    /// </summary>
    internal sealed class StandInServer : IDisposable
    {
        public const string User = "admin";
        public const string Password = "secret";
        public readonly string Url;
        public readonly string AdminUrl;
        public readonly string TransactPort = FreePort().ToString();
        private readonly System.Diagnostics.Process _process;

        public StandInServer(string transactHost = null)
        {
            int port = FreePort();
            Url = "http://localhost:" + port + "/";
            int adminPort = FreePort();
            AdminUrl = "http://localhost:" + adminPort + "/Admin";
            string data = Path.GetFullPath("work/videoserver.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(data));
            File.WriteAllText(data, File.ReadAllText("sample.xml")
                .Replace("@HOST@", transactHost ?? System.Net.Dns.GetHostName())
                .Replace("\"8081\"", "\"" + adminPort + "\"")
                .Replace("\"9100\"", "\"" + TransactPort + "\""));
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono",
                string.Format("VideoServer.exe \"{0}\" {1} {2} {3}", data, port, User, Password));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            _process = System.Diagnostics.Process.Start(start);
            _process.OutputDataReceived += delegate { };
            _process.BeginOutputReadLine();
            App.WaitFor(delegate
            {
                try
                {
                    using (new System.Net.Sockets.TcpClient("localhost", port))
                    using (new System.Net.Sockets.TcpClient("localhost", adminPort))
                        return true;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    return false;
                }
            }, 20);
        }

        public static int FreePort()
        {
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
        }
    }
}
