/*
 * Runs a text-driven session against GameHost. Each input line is echoed, split into a command
 * word and the rest, and handed to the host method for that event, until standard input ends.
 * Command words are case-insensitive, and bad numbers or arguments print an error without ending
 * the loop.
 */
using System;
using System.Linq;

namespace Pokemoons.Example
{
    public static class Program
    {
        /// <summary>Reads one command a line from standard input; see the README for the commands.</summary>
        public static void Main()
        {
            var host = new GameHost();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting into at most two parts keeps everything after the first space as one
                // argument, so "type scan dex" passes "scan dex" to the terminal.
                string[] words = line.Trim().Split(' ', 2);
                string rest = words.Length > 1 ? words[1].Trim() : "";
                Console.WriteLine("> " + line.Trim());
                try
                {
                    switch (words[0].ToLowerInvariant())
                    {
                        case "round": host.StartRound(); break;
                        case "land": host.Land(rest); break;
                        case "grab": host.Grab(int.Parse(rest)); break;
                        case "ship": host.Ship(int.Parse(rest)); break;
                        case "type": host.Type(rest); break;
                        // Repeated spaces are dropped; "sell 3 5" sells items 3 and 5. ToList
                        // parses every number before Sell runs, so one bad number sells nothing.
                        case "sell": host.Sell(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList()); break;
                        // Any argument other than exactly "all" is a plain leave.
                        case "leave": host.Leave(rest == "all"); break;
                        case "save": host.Save(); break;
                        case "delete": host.Delete(); break;
                        case "": break;
                        default: Console.WriteLine("Unknown command. Commands: round, land MOON, grab N, ship N, type TEXT, sell N..., leave, leave all, save, delete"); break;
                    }
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException)
                {
                    // An item number outside Spawned throws ArgumentOutOfRangeException, which is
                    // an ArgumentException, so it is reported here too.
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }
    }
}
