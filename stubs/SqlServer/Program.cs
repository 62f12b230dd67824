// Stand-in for SQL Server: a TDS listener on 127.0.0.1 that SqlClient connects to with an ordinary
// connection string (Data Source=127.0.0.1,PORT;...), keeping the data in a SQLite file.
// Usage: dotnet SqlServerStandIn.dll --port 14330 --db /path/file.db [--verbose]
// (the port may also come from the environment variable SQLSTANDIN_PORT, the file from SQLSTANDIN_DB).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static bool Verbose;

        public static int Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("SQLSTANDIN_PORT"), out int p) ? p : 14330;
            string db = Environment.GetEnvironmentVariable("SQLSTANDIN_DB") ?? "sqlserver-standin.db";
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port" when i + 1 < args.Length: port = int.Parse(args[++i]); break;
                    case "--db" when i + 1 < args.Length: db = args[++i]; break;
                    case "--verbose": Verbose = true; break;
                    default: Console.Error.WriteLine("usage: SqlServerStandIn --port N --db FILE [--verbose]"); return 2;
                }
            }
            var engine = new Engine(db);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port + " (data in " + db + ")");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new TdsConnection(client, engine).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
