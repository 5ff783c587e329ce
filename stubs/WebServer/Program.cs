// Stand-in for the game's web server: runs WebServer on 127.0.0.1 until the standard input closes or Enter is typed.
// Usage: dotnet run --project stubs/WebServer -- [port] [folder for the crash reports]
using System;

static class Program
{
    static void Main(string[] Args)
    {
        var Server = new WebServer(Args.Length > 1 ? Args[1] : null) { Log = Console.Out };
        int Port = Server.Start(Args.Length > 0 ? int.Parse(Args[0]) : 8077);
        Console.WriteLine("Web server on 127.0.0.1:" + Port + " (set TEM2_SERVER=127.0.0.1:" + Port + " for the game)");
        Console.ReadLine();
        Server.Stop();
    }
}
