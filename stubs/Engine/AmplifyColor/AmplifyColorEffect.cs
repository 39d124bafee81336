// Stand-in for the colour-grading camera effect (AmplifyColorEffect): a renderer. It grades
// nothing; it keeps the lookup texture that the game sets.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
    public Texture LutTexture;
}
