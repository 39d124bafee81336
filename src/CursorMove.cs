/*
 * Draws a texture as a mouse cursor through IMGUI in place of the system cursor. On focus it hides
 * the system cursor and caches the size and offset times scale, truncated to int. Each OnGUI pass
 * then places the texture on the mouse unless Disable has set the hide flag.
 */
using UnityEngine;

public class CursorMove : MonoBehaviour {

    public Texture2D cursor;
    public int cursorSizeX;
    public int cursorSizeY;
    public int cursorSizeOffsetX;
    public int cursorSizeOffsetY;
    public float scale;
    private Rect pos;
    private int cursorSizeOffsetX_S;
    private int cursorSizeOffsetY_S;
    private int cursorSizeX_S;
    private int cursorSizeY_S;
    private bool hide;

    void OnApplicationFocus()
    {
         Cursor.visible=false;
        cursorSizeOffsetX_S = (int)(cursorSizeOffsetX * scale);
        cursorSizeOffsetY_S = (int)(cursorSizeOffsetY * scale);
        cursorSizeX_S = (int)(cursorSizeX * scale);
        cursorSizeY_S = (int)(cursorSizeY * scale);
    }

    void OnGUI()
    {
            // The rect is centred on the mouse and then shifted by the scaled offset. For example,
            // size 32 at scale 1.5 gives a 48-pixel square that starts 24 pixels up and left of
            // the pointer.
            pos = new Rect(
           Event.current.mousePosition.x - cursorSizeX_S/2+ cursorSizeOffsetX_S,
           Event.current.mousePosition.y - cursorSizeY_S / 2+ cursorSizeOffsetY_S,
             cursorSizeX_S, cursorSizeY_S);
        if (!hide)
        {
        GUI.DrawTexture(pos, cursor);
        }
    }

    public void Enable() {
        hide = false;
    }

    public void Disable()
    {
        hide = true;
    }



}
