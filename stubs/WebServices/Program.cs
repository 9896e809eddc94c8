// Stand-in for the vendor's web services, which cannot be had: starts StandInServer on this machine
// (http://localhost:<port>/, 8731 unless given) and the mail receiver (MailReceiver, port 8725) until Ctrl+C.
// CalreLor/App.config points the program at both.
using System;
using System.IO;
using System.Threading;

namespace WebServices
{
    static class Program
    {
        /// <summary>
        /// Arguments: [port] [users file]; the users file defaults to users.txt beside the program.
        /// </summary>
        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : StandInServer.DefaultPort;
            var usersFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt");
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };

            var mailFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mail");
            using (var server = new StandInServer(port, usersFile))
            using (var mail = new MailReceiver(MailReceiver.DefaultPort, mailFolder))
            {
                server.Start();
                mail.Start();
                Console.WriteLine("Web services stand-in at {0} (tools: {1}, common: {2}, catalog: {3}); users in {4}. Ctrl+C stops it.",
                    server.BaseAddress, server.ToolsServiceAddress, server.CommonWebServiceAddress, server.CatalogAddress, usersFile);
                Console.WriteLine("Translations and updates at {0}; mail received on port {1} is stored in {2}.", server.UpdateAddress, mail.Port, mailFolder);
                stopped.WaitOne();
            }
        }
    }
}
