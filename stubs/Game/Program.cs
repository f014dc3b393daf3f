// Stand-in for the game that the launcher downloads and starts; the game itself is not rebuilt.
// It prints the server ip, port and id the launcher starts it with and whether the launcher's
// config (mod_launcher/stab/launcher_env.json) stands beside it, then waits for Enter.
using System;
using System.IO;

namespace Game
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Game stand-in");
            Console.WriteLine("server ip: {0}", args.Length > 0 ? args[0] : "");
            Console.WriteLine("server port: {0}", args.Length > 1 ? args[1] : "");
            Console.WriteLine("server id: {0}", args.Length > 2 ? args[2] : "");
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mod_launcher", "stab", "launcher_env.json");
            Console.WriteLine("launcher_env.json: {0}", File.Exists(config) ? "found" : "missing");
            Console.WriteLine("Press Enter to quit.");
            Console.ReadLine();
        }
    }
}
