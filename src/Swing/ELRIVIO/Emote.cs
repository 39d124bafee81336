/*
 * A plain value pairing an emote type with a target character and a free-form string argument.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public struct Emote
    {
        public EmoteType type;
        public Character target;
        public string argument;

        public Emote(EmoteType _type, Character _char, string _argument)
        {
            type = _type;
            target = _char;
            argument = _argument;
        }
    }
}
