// Stands in for the product's web API server (the *.ashx endpoints called by the web API client in
// GarsaRo.Modules.WebApi), which can't be had. See ApiServer.cs for what it answers.
// Start: mono stubs/WebApiServer/bin/Debug/net48/WebApiServer.exe [port]   (default 8080)
using System;
using System.Threading;

namespace WebApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            ApiServer server = new ApiServer(port);
            server.Start();
            Console.WriteLine("Web API stand-in listening on http://localhost:{0}/ (loopback only)", port);
            Console.WriteLine("Commands: history <login> <m|c|f|v> <in|out> <remote> [duration or text] | quit");

            // The console is the hook that feeds call and message history (the SIP side is not here).
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(new[] { ' ' }, 6, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                    continue;
                if (w[0] == "quit")
                    break;
                if (w[0] == "history" && w.Length >= 5)
                {
                    string extra = w.Length > 5 ? w[5] : "";
                    int cd;
                    bool isCall = w[2] == "c" || w[2] == "v";
                    int.TryParse(isCall ? extra : "0", out cd);
                    int id = server.AddHistory(w[1], w[2], w[3], w[4], isCall ? "" : extra, cd);
                    Console.WriteLine(id > 0 ? "added history entry " + id : "no such account: " + w[1]);
                }
                else
                {
                    Console.WriteLine("unknown command");
                }
            }
            // Without a console (started in the background) the server keeps serving.
            if (line == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}
