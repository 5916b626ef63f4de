// Stands in for SQL Server (TDS over SQLite): the TCP listener, one thread per client connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers.Sql
{
    public sealed class TdsServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string dataDirectory;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private volatile bool running;

        public TdsServer(int port, string dataDirectory)
        {
            // Binds to the loopback address only, so clients on other machines cannot connect,
            // whereas SQL Server can listen on every network address of its host.
            listener = new TcpListener(IPAddress.Loopback, port);
            this.dataDirectory = Path.GetFullPath(dataDirectory);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            Directory.CreateDirectory(dataDirectory);
            listener.Start();
            running = true;
            new Thread(Accept) { IsBackground = true, Name = "TdsServer" }.Start();
        }

        public void Stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.Close();
                }
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Accept()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    continue;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (TdsSession session = new TdsSession(client.GetStream(), dataDirectory))
                {
                    session.Run();
                }
            }
            catch (Exception e)
            {
                if (running && !(e is IOException) && !(e is ObjectDisposedException))
                {
                    Console.Error.WriteLine("TdsServer: " + e);
                }
            }
            finally
            {
                lock (clients)
                {
                    clients.Remove(client);
                }
                client.Close();
            }
        }
    }
}
