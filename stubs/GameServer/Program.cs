// Stand-in for the game's server (not the real service): runs it until the process is killed.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerHandle server = Server.Start();
            Console.WriteLine("Game server listening on " + server.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
