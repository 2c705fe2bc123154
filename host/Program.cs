/*
 * Runs the game host from the command line: boots the game, then passes each line of standard
 * input to GameHost.Execute until the game quits, input ends or a command returns false.
 */
using System;
using UnityEngine.StandIn;

namespace EvnonexHost
{
    public static class Program
    {
        /// dotnet run --project host -- [--data DIR], then one command a line on standard input.
        public static int Main(string[] args)
        {
            string data = ".data";
            // A later --data wins; a trailing one without a value is ignored.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data") { data = args[i + 1]; }
            }
            try
            {
                GameHost.Start(data);
                string line;
                while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
                {
                    if (!GameHost.Execute(line)) { break; }
                }
                GameHost.Stop();
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return 1;
            }
        }
    }
}
