// Stand-in for the app's content and login server, run as a console program:
//   dotnet run --project stubs/Server -- [--port N] [--data DIR] [--delay MS]
// It serves until it is stopped (Ctrl+C or kill).
using System;

namespace ContentServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8090, delay = 0;
            string dataDir = null;
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); break;
                    case "--data": dataDir = value; break;
                    case "--delay": delay = int.Parse(value); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            Server server = dataDir == null ? Server.Start(port) : Server.Start(port, dataDir);
            server.FileDelay = delay;
            server.Log = Console.Out;
            Console.WriteLine("ContentServer listening on " + server.BaseUrl + ", manifest " + server.VersionUrl);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
