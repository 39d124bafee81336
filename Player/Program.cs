using System;
using System.IO;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start: builds the scene that is asked for (the game by default, "prototype" or
    /// "databasetest"), then reads one command a line from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] _args)
        {
            string scene = _args.Length > 0 ? _args[0].ToLowerInvariant() : "game";
            switch (scene)
            {
                case "game":
                    GameScene.Build(Story("game.json"));
                    break;
                case "prototype":
                    PrototypeScene.Build(Story("prototype.json"));
                    break;
                case "databasetest":
                    DatabaseTestScene.Build();
                    break;
                default:
                    Console.Error.WriteLine("scenes: game, prototype, databasetest");
                    return 2;
            }
            var host = new Host(Console.Out);
            PlayerLoop.Broadcast("OnApplicationFocus", true);
            host.Settle();
            Console.Write(host.Look());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                if (!host.Run(line))
                {
                    break;
                }
            }
            return 0;
        }

        /// <summary>The compiled story shipped beside the Player.</summary>
        public static string Story(string _file)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Story", _file));
        }
    }
}
