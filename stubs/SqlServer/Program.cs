// Stands in for Microsoft SQL Server: listens for TDS on 127.0.0.1 and hands every login, query and
// stored procedure call to PostgreSQL through Npgsql (Session.cs; start.sh sets it up and says how).
//   mono SqlServer.exe [--port 14330] [--postgres "Host=127.0.0.1;Port=5433"] [--trace]
// Defaults come from SQLSERVER_PORT, SQLSERVER_POSTGRES and SQLSERVER_TRACE=1.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("SQLSERVER_PORT"), out int p) ? p : 14330;
            string postgres = Environment.GetEnvironmentVariable("SQLSERVER_POSTGRES") ?? "Host=127.0.0.1;Port=5433";
            Session.Trace = Environment.GetEnvironmentVariable("SQLSERVER_TRACE") == "1";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--postgres" && i + 1 < args.Length) postgres = args[++i];
                else if (args[i] == "--trace") Session.Trace = true;
                else if (int.TryParse(args[i], out int q)) port = q;
                else { Console.Error.WriteLine("usage: SqlServer.exe [--port N] [--postgres NPGSQL-CONNECTION-STRING] [--trace]"); return 2; }
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", PostgreSQL at " + postgres);
            for (int id = 1; ; id++)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var session = new Session(client, postgres, id);
                new Thread(session.Run) { IsBackground = true, Name = "tds-" + id }.Start();
            }
        }
    }
}
