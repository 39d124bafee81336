/*
 * Builds runes from editable assets and indexes them by meaning. The Rune constructor copies the
 * builder's meanings and sprite, stores its name trimmed and lowercased, sets count to 1, and
 * registers the rune in the static finder under each meaning in lowercase.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
    [CreateAssetMenu(fileName = "Rune", menuName = "ELRIVIO/Obsolete/Rune", order = 5)]
    public class RuneBuilder : Builder<Rune>
    {
        public string[] meanings;
        public Sprite sprite;

        public override Rune Build()
        {
            return new Rune(this);
        }
    }

    public class Rune
    {
        /// <summary>
        /// Shared by all runes; the first rune registered for a meaning keeps it, and later runes
        /// with that meaning are skipped.
        /// </summary>
        public static Dictionary<string, Rune> finder = new Dictionary<string, Rune>();

        public string[] meanings;
        public Sprite sprite;
        public int count;
        public string name;

        public Rune(RuneBuilder b)
        {
            meanings = b.meanings;
            count = 1;
            name = b.name.Trim().ToLower();
            sprite = b.sprite;

            Register();
        }

        void Register()
        {
            foreach (string m in meanings)
                if (!finder.ContainsKey(m.ToLower()))
                    finder.Add(m.ToLower(), this);
        }
    }
}
