// Stand-in for the program's quotes service: starts FinancesApiServer.
//   dotnet run --project stubs/FinancesApi -- <port> <data file>
using System;
using System.Threading;

namespace FinancesApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: FinancesApi <port> <data file>");
                Environment.Exit(2);
                return;
            }
            FinancesApiServer server = new FinancesApiServer(port, args[1]);
            server.Start();
            Console.WriteLine("Finances API stand-in on http://127.0.0.1:" + server.Port + "/ answering from " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
