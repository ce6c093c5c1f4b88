// The example host's entry: reads one command a line from standard input.
using System;

namespace EVVANOR.StorageMOD.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Needs exactly three arguments, with a third that bool.TryParse accepts in any letter
            // case. Otherwise it prints the usage and builds nothing.
            if (args.Length != 3 || !bool.TryParse(args[2], out bool canCheat))
            {
                Console.WriteLine("usage: <game saves folder> <game name> <cheats available: true|false>");
                return;
            }

            var game = new ExampleGame(args[0], args[1], canCheat);
            Console.WriteLine("commands: " + ExampleGame.Commands);
            string line;
            // Stops at the end of input or at a line that trims to quit. quit itself never reaches
            // Run.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine(game.Run(line));
            }
        }
    }
}
