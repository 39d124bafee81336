using System.Globalization;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts a scene as the Player does and plays commands on it.</summary>
    public sealed class Session
    {
        public readonly Host host;
        public readonly StringWriter output = new StringWriter();
        public GameScene game;
        public PrototypeScene prototype;

        private Session()
        {
            host = new Host(output);
        }

        /// <summary>The game scene with its story, settled on the start screen.</summary>
        public static Session Game()
        {
            PlayerLoop.Reset();
            Debug.echo = false;
            var session = new Session();
            session.game = GameScene.Build(Program.Story("game.json"));
            session.host.Settle();
            return session;
        }

        /// <summary>The prototype scene with its story, settled on its first line; the static finders start empty, as in a new player.</summary>
        public static Session Prototype()
        {
            PlayerLoop.Reset();
            Debug.echo = false;
            ItemBuilder.finder.Clear();
            Swing.ELRIVIO.Rune.finder.Clear();
            var session = new Session();
            session.prototype = PrototypeScene.Build(Program.Story("prototype.json"));
            session.host.Settle();
            return session;
        }

        /// <summary>Runs the test under that culture, as a player's system set to it would.</summary>
        public static void UnderCulture(string _name, System.Action _test)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(_name);
            try
            {
                _test();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>Runs each command line and returns what the last one printed.</summary>
        public string Do(params string[] _commands)
        {
            foreach (string command in _commands)
            {
                output.GetStringBuilder().Clear();
                host.Run(command);
            }
            return output.ToString();
        }

        /// <summary>Clicks until the screen shows that text, and returns the screen.</summary>
        public string ClickUntil(string _text, int _most = 12)
        {
            for (int i = 0; i < _most; i++)
            {
                string screen = Do("click");
                if (screen.Contains(_text))
                {
                    return screen;
                }
            }
            throw new Xunit.Sdk.XunitException("no \"" + _text + "\" after " + _most + " clicks:\n" + host.Look());
        }

        /// <summary>Presses the button whose label holds that text.</summary>
        public string Choose(string _label)
        {
            foreach (string line in host.Look().Split('\n'))
            {
                if (line.StartsWith("(") && line.Contains(_label))
                {
                    return Do("press " + line.Substring(1, line.IndexOf(')') - 1));
                }
            }
            throw new Xunit.Sdk.XunitException("no button \"" + _label + "\" in:\n" + host.Look());
        }
    }
}
