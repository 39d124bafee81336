/*
 * Holds one focus instruction, made of a FocusTarget, a type string and a character target string,
 * all set by the constructor.
 */
namespace Swing.ELRIVIO
{
    public struct FocusCommand
    {
        public FocusTarget target;
        public string characterTarget;
        public string type;

        public FocusCommand(FocusTarget _target, string _type, string _characterTarget)
        {
            characterTarget = _characterTarget;
            target = _target;
            type = _type;
        }
    }

}
