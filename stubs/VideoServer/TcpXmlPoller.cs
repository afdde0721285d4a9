// Stand-in for the video system's Transact service (outside program): its Tcp Xml provider,
// which connects to a source as a TCP client and reads the transactions sent to it.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VideoServer
{
    /// <summary>
    /// Every 2 seconds tries to connect to the source's host and port; once connected, reads until
    /// the peer closes and prints each transaction (ended by a zero byte, one byte a character).
    /// A refused or failed connection is normal and not reported.
    /// </summary>
    internal class TcpXmlPoller
    {
        private const int IntervalMilliseconds = 2000;
        private static readonly Encoding _latin1 = Encoding.GetEncoding(28591);

        private readonly string _sourceName;
        private readonly string _host;
        private readonly int _port;

        public TcpXmlPoller(string sourceName, string host, int port)
        {
            _sourceName = sourceName;
            _host = host;
            _port = port;
        }

        public string Host { get { return _host; } }

        public int Port { get { return _port; } }

        public void Start()
        {
            Thread thread = new Thread(Poll);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Poll()
        {
            while (true)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        IAsyncResult connecting = client.BeginConnect(_host, _port, null, null);
                        if (connecting.AsyncWaitHandle.WaitOne(IntervalMilliseconds))
                        {
                            client.EndConnect(connecting);
                            Console.WriteLine("{0:HH:mm:ss} Tcp Xml source \"{1}\": connected to {2}:{3}", DateTime.Now, _sourceName, _host, _port);
                            Read(client.GetStream());
                        }
                    }
                }
                catch (SocketException)
                {
                }
                catch (IOException)
                {
                }
                Thread.Sleep(IntervalMilliseconds);
            }
        }

        private void Read(NetworkStream stream)
        {
            MemoryStream transaction = new MemoryStream();
            byte[] buffer = new byte[4096];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (buffer[i] == 0)
                    {
                        Print(transaction, "");
                        transaction.SetLength(0);
                    }
                    else
                    {
                        transaction.WriteByte(buffer[i]);
                    }
                }
            }
            if (transaction.Length > 0)
            {
                Print(transaction, " (unterminated)");
            }
            Console.WriteLine("{0:HH:mm:ss} Tcp Xml source \"{1}\": closed", DateTime.Now, _sourceName);
        }

        private void Print(MemoryStream transaction, string note)
        {
            Console.WriteLine("{0:HH:mm:ss} Tcp Xml source \"{1}\": transaction{2}:{3}{4}", DateTime.Now, _sourceName, note, Environment.NewLine, _latin1.GetString(transaction.ToArray()));
        }
    }
}
