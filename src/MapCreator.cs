/*
 * Fills outputTexture with a freshly randomized map. Random transforms and brush texture offsets
 * are set on mapCreatorMat, and the material is then drawn into the texture with Graphics.Blit.
 * Randomize can be run from the inspector context menu.
 */
using UnityEngine;

public class MapCreator : MonoBehaviour
{
    public Material mapCreatorMat;
    public RenderTexture outputTexture;
    
    [ContextMenu("Randomize")]
    public void Randomize() {
        // Water gets 4 rotation steps, so its turn is a multiple of 90 degrees. Mountains and
        // trees get 128 steps of about 2.8 degrees.
        Matrix4x4 waterMatrix = RandomTRS(4);
        Matrix4x4 mountainMatrix = RandomTRS(128);
        Matrix4x4 treeMatrix = RandomTRS(128);

        mapCreatorMat.SetMatrix("_WaterMatrix", waterMatrix);
        mapCreatorMat.SetMatrix("_MountainMatrix", mountainMatrix);
        mapCreatorMat.SetMatrix("_TreeMatrix", treeMatrix);

        mapCreatorMat.SetTextureOffset("_WaterBrush", RandomOffset());
        mapCreatorMat.SetTextureOffset("_TreeBrush", RandomOffset());
        mapCreatorMat.SetTextureOffset("_MountainBrush", RandomOffset());

        Graphics.Blit(null, outputTexture, mapCreatorMat);
    }

    private Matrix4x4 RandomTRS(int rotationSteps) {
        // X and y translations each fall in 0 to 1000. The integer Random.Range excludes its top,
        // so 4 steps picks 0, 90, 180 or 270 degrees about z.
        return Matrix4x4.TRS(Vector3.right * Random.value * 1000f + Vector3.up * Random.value * 1000f, Quaternion.Euler(0, 0, Random.Range(0, rotationSteps) * 360f / rotationSteps), Vector3.one);
    }

    private Vector2 RandomOffset() {
        return new Vector2(Random.value, Random.value);
    }
}
