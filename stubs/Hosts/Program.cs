/*
 * Stand-in for the servers the program talks to: the marking system GISM, the GS1 GTIN service, the
 * licence server and the update server. One console program, an HttpListener on 127.0.0.1:
 *
 *     Hosts.exe [port] [data folder]        (defaults: 8765 and ./HostsData)
 *
 * serves http://127.0.0.1:<port>/gism/, /gs1/, /license/ and /update/ (see HostServer) until Enter
 * (or, with no console input, until the process is ended).
 */
using System;
using System.IO;
using System.Threading;

namespace Hosts
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            var dataFolder = args.Length > 1 ? args[1] : Path.Combine(Environment.CurrentDirectory, "HostsData");

            var server = new HostServer(dataFolder);
            server.Start(port);
            Console.WriteLine($"Hosts: http://127.0.0.1:{port}/ (gism/, gs1/, license/, update/), данные в {dataFolder}. Enter - остановить.");
            if (Console.IsInputRedirected)
            {
                Thread.Sleep(Timeout.Infinite);
            }

            Console.ReadLine();
            server.Stop();
        }
    }
}
