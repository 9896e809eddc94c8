// Stand-in for the mail server that CalreLor's error reports (EmailIssueReporter) are sent through, which cannot be
// had: a plain SMTP receiver on this machine (HELO/EHLO, MAIL, RCPT, DATA, RSET, NOOP, QUIT; no authentication or
// TLS) that stores each message it receives, as sent, in a file of its folder (<time>-<number>.eml).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebServices
{
    public sealed class MailReceiver : IDisposable
    {
        public const int DefaultPort = 8725;

        readonly TcpListener _listener;
        Thread _thread;
        int _count;

        public MailReceiver(int port, string folder)
        {
            Port = port;
            Folder = folder;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get; }

        public string Folder { get; }

        public void Start()
        {
            Directory.CreateDirectory(Folder);
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "MailReceiver" };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            _thread?.Join(5000);
        }

        void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Converse(client));
            }
        }

        void Converse(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 localhost mail stand-in");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Commands are matched by their first four letters alone and in any order,
                        // and addresses are never checked, so DATA is accepted and stored even
                        // without an earlier MAIL and RCPT; an SMTP server requires MAIL and at
                        // least one accepted RCPT before DATA, and refuses DATA without them.
                        var command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                        if (command == "EHLO" || command == "HELO")
                            writer.WriteLine("250 localhost");
                        else if (command == "MAIL" || command == "RCPT" || command == "RSET" || command == "NOOP")
                            writer.WriteLine("250 OK");
                        else if (command == "DATA")
                        {
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var message = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                            var file = Path.Combine(Folder, string.Format("{0:yyyyMMdd-HHmmss}-{1}.eml", DateTime.UtcNow, Interlocked.Increment(ref _count)));
                            File.WriteAllText(file + ".part", message.ToString(), new UTF8Encoding(false));
                            File.Move(file + ".part", file);
                            Console.WriteLine("mail stored in {0}", file);
                            writer.WriteLine("250 OK stored");
                        }
                        else if (command == "QUIT")
                        {
                            writer.WriteLine("221 Bye");
                            return;
                        }
                        else
                            writer.WriteLine("502 Command not implemented");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
