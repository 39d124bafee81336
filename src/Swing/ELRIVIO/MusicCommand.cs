/*
 * Holds one music request: a target name, a duration and a loop flag. FadeOutCommand builds one
 * with a null target, duration 1 and no loop.
 */
namespace Swing.ELRIVIO
{
	public class MusicCommand
	{
		public string target;
		public float  duration;
		public bool   loop;

		public MusicCommand(string _target, float _duration, bool _loop) {
			target   = _target;
			duration = _duration;
			loop     = _loop;
		}

		public static MusicCommand FadeOutCommand() {
			return new MusicCommand(null, 1, false);
		}
	}
}
