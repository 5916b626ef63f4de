// The replacement servers' console program: serves every replacement SOAP service and the SQL Server stand-in on 127.0.0.1.
using System;
using System.IO;
using System.Threading;
using Servers.Soap;
using Servers.Sql;

namespace Servers
{
    public static class Program
    {
        // mono Servers.exe [--port N] [--sql-port M] [--data DIR]; runs until Ctrl-C or until it is ended.
        public static int Main(string[] args)
        {
            int port = 8090, sqlPort = 14330;
            string dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (value != null && args[i] == "--port")
                {
                    port = int.Parse(value);
                }
                else if (value != null && args[i] == "--sql-port")
                {
                    sqlPort = int.Parse(value);
                }
                else if (value != null && args[i] == "--data")
                {
                    dataDir = Path.GetFullPath(value);
                }
                else
                {
                    Console.Error.WriteLine("usage: Servers.exe [--port N] [--sql-port M] [--data DIR]");
                    return 2;
                }
            }
            using (SoapHost host = Services.CreateHost(port, dataDir))
            using (var sql = new TdsServer(sqlPort, dataDir))
            {
                host.Start();
                sql.Start();
                foreach (string path in host.Paths)
                {
                    Console.WriteLine(host.BaseUrl + path);
                }
                Console.WriteLine("SQL Server stand-in: 127.0.0.1," + sql.Port + " (data " + dataDir + ")");
                var done = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                done.WaitOne();
            }
            return 0;
        }
    }
}
