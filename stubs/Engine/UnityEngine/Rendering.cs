// Stand-in for the Unity engine (UnityEngine): assets, cameras, renderers, textures, audio, GUI and
// the bit of 2D physics that the game uses. A renderer: nothing is drawn and no sound is made;
// what is set is stored, and textures hold plain pixel arrays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    #region Assets

    /// <summary>
    /// Any name gives a new shader here; Unity's Shader.Find returns null for a shader it can't
    /// find.
    /// </summary>
    public class Shader : Object
    {
        public static Shader Find(string _name)
        {
            return new Shader { name = _name };
        }
    }

    /// <summary>A material: its properties are stored as set.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, object> others = new Dictionary<string, object>();

        public Shader shader;
        public Color color = Color.white;

        public Material(Shader _shader)
        {
            shader = _shader;
        }

        public Material(Material _source)
        {
            shader = _source.shader;
            color = _source.color;
            floats = new Dictionary<string, float>(_source.floats);
            others = new Dictionary<string, object>(_source.others);
        }

        internal override Object CopyAsset()
        {
            return new Material(this);
        }

        public float GetFloat(string _name)
        {
            return floats.TryGetValue(_name, out float f) ? f : 0f;
        }

        public void SetFloat(string _name, float _value)
        {
            floats[_name] = _value;
        }

        public void SetMatrix(string _name, Matrix4x4 _value)
        {
            others[_name] = _value;
        }

        public void SetTextureOffset(string _name, Vector2 _value)
        {
            others[_name + "_ST"] = _value;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }


    /// <summary>A texture of pixels; reads clamp to its edges.</summary>
    public class Texture2D : Texture
    {
        internal Color[] pixels;

        public Texture2D(int _width, int _height)
        {
            width = _width;
            height = _height;
            pixels = new Color[_width * _height];
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whereas Unity clamps or
        /// repeats them according to the texture's wrapMode.
        /// </summary>
        public Color GetPixel(int _x, int _y)
        {
            if (pixels.Length == 0)
            {
                return Color.clear;
            }
            return pixels[Mathf.Clamp(_y, 0, height - 1) * width + Mathf.Clamp(_x, 0, width - 1)];
        }

        public void SetPixel(int _x, int _y, Color _c)
        {
            if (_x >= 0 && _y >= 0 && _x < width && _y < height)
            {
                pixels[_y * width + _x] = _c;
            }
        }

        /// <summary>Samples at normalised coordinates, blending the four nearest pixels.</summary>
        public Color GetPixelBilinear(float _u, float _v)
        {
            float x = _u * width - 0.5f, y = _v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        /// <summary>Copies pixels from the active render texture, clipped to both.</summary>
        public void ReadPixels(Rect _source, int _destX, int _destY)
        {
            // With no active render texture this copies nothing, whereas Unity then reads from the
            // screen.
            RenderTexture src = RenderTexture.active;
            if (src == null)
            {
                return;
            }
            for (int y = 0; y < (int)_source.height; y++)
            {
                for (int x = 0; x < (int)_source.width; x++)
                {
                    int sx = (int)_source.x + x, sy = (int)_source.y + y;
                    if (sx >= 0 && sy >= 0 && sx < src.width && sy < src.height)
                    {
                        SetPixel(_destX + x, _destY + y, src.pixels[sy * src.width + sx]);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is uploaded here, since SetPixel already wrote into the pixel array; in Unity,
        /// Apply sends the SetPixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        internal Color[] pixels;

        public static RenderTexture active;

        public RenderTexture(int _width, int _height, int _depth)
        {
            width = _width;
            height = _height;
            pixels = new Color[_width * _height];
        }
    }

    public static class Graphics
    {
        /// <summary>A renderer's work: draws nothing, so the destination keeps its pixels.</summary>
        public static void Blit(Texture _source, RenderTexture _dest, Material _mat)
        {
        }
    }

    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 100, 100);
        public Texture2D texture;
    }

    public class Font : Object
    {
    }

    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset(string _text)
        {
            content = _text;
        }

        public string text
        {
            get { return content; }
        }
    }

    #endregion

    #region Cameras and renderers

    /// <summary>An orthographic camera looking down z: converts between screen, viewport and world.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                GameObject g = GameObject.FindGameObjectWithTag("MainCamera");
                return g != null ? g.GetComponent<Camera>() : null;
            }
        }

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public float aspect
        {
            get { return (float)pixelWidth / pixelHeight; }
        }

        public Vector3 ScreenToViewportPoint(Vector3 _p)
        {
            return new Vector3(_p.x / pixelWidth, _p.y / pixelHeight, _p.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 _p)
        {
            return new Vector3(_p.x * pixelWidth, _p.y * pixelHeight, _p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 _p)
        {
            var local = new Vector3((_p.x - 0.5f) * 2f * orthographicSize * aspect, (_p.y - 0.5f) * 2f * orthographicSize, _p.z);
            Vector3 world = transform.TransformPoint(new Vector3(local.x / transform.lossyScale.x, local.y / transform.lossyScale.y, 0));
            return new Vector3(world.x, world.y, transform.position.z + _p.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 _p)
        {
            Vector3 local = Vector3.Scale(transform.InverseTransformPoint(_p), transform.lossyScale);
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, _p.z - transform.position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 _p)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(_p));
        }

        public Vector3 WorldToScreenPoint(Vector3 _p)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(_p));
        }
    }

    public class Renderer : Component
    {
        private Material shared;
        private Material own;

        public bool enabled = true;

        /// <summary>The material shared with other renderers; a default one until set.</summary>
        public Material sharedMaterial
        {
            get { return shared ?? (shared = new Material(Shader.Find("Sprites/Default"))); }
            set { shared = value; own = null; }
        }

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get { return own ?? (own = new Material(sharedMaterial)); }
            set { own = value; }
        }

        public int sortingOrder;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public bool flipY;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    #endregion

    #region Audio

    public class AudioClip : Object
    {
        public float length = 1f;

        public static AudioClip Create(string _name, float _length)
        {
            return new AudioClip { name = _name, length = _length };
        }
    }

    /// <summary>Plays a clip silently: isPlaying stays true for the clip's length unless looping or stopped.</summary>
    public sealed class AudioSource : Behaviour
    {
        private float endTime = -1f;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        /// <summary>
        /// The end time comes from Time.time, so a scaled or paused game clock stretches or freezes
        /// the clip here, while Unity's audio playback does not follow Time.timeScale.
        /// </summary>
        public bool isPlaying
        {
            get { return endTime >= 0f && (loop || Time.time < endTime); }
        }

        public void Play()
        {
            endTime = clip != null ? Time.time + clip.length : -1f;
        }

        public void Stop()
        {
            endTime = -1f;
        }
    }

    #endregion

    #region GUI

    public class GUIStyle
    {
        public int fontSize;
        public Font font;
    }

    /// <summary>Immediate-mode GUI: the frame's labels are kept so that the host can print them.</summary>
    public static class GUI
    {
        /// <summary>The labels drawn during the current frame's OnGUI.</summary>
        public static readonly List<string> labels = new List<string>();

        public static Color color = Color.white;

        public static void Label(Rect _position, string _text)
        {
            labels.Add(_text);
        }

        public static void Label(Rect _position, string _text, GUIStyle _style)
        {
            labels.Add(_text);
        }

        public static void DrawTexture(Rect _position, Texture _image)
        {
        }
    }

    public static class GUILayout
    {
        public static void Space(float _pixels)
        {
        }

        public static void Label(string _text, GUIStyle _style)
        {
            GUI.labels.Add(_text);
        }
    }

    #endregion

    #region Physics 2D

    public class PhysicsMaterial2D : Object
    {
    }

    /// <summary>A body that falls under gravity each frame.</summary>
    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public PhysicsMaterial2D sharedMaterial;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal abstract Rect Bounds { get; }

        internal bool OverlapPoint(Vector2 _p)
        {
            return Bounds.Contains(_p);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        /// <summary>
        /// The box is axis-aligned here and ignores the transform's rotation, whereas Unity rotates
        /// a BoxCollider2D with its object.
        /// </summary>
        internal override Rect Bounds
        {
            get
            {
                Vector2 s = Vector2.Scale(size, transform.lossyScale);
                Vector2 c = (Vector2)transform.position + Vector2.Scale(offset, transform.lossyScale);
                return new Rect(c - s / 2, s);
            }
        }
    }

    public class Collision2D
    {
    }

    /// <summary>Moves the bodies and reports first overlaps with trigger colliders.</summary>
    public static class Physics2D
    {
        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity = new Vector2(0, -9.81f);

        private static IEnumerable<Collider2D> ActiveColliders()
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider2D>().Where(c => c.enabled && !c.destroyed);
        }

        public static Collider2D OverlapPoint(Vector2 _point)
        {
            return ActiveColliders().FirstOrDefault(c => c.OverlapPoint(_point));
        }

        internal static void Step()
        {
            List<Rigidbody2D> bodies = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Rigidbody2D>().ToList();
            if (bodies.Count == 0)
            {
                touching.Clear();
                return;
            }
            List<Collider2D> triggers = ActiveColliders().Where(c => c.isTrigger).ToList();
            foreach (Rigidbody2D body in bodies)
            {
                body.velocity += gravity * Time.deltaTime;
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
                foreach (Collider2D own in body.GetComponents<Collider2D>().Where(c => c.enabled))
                {
                    foreach (Collider2D trigger in triggers.Where(t => t.gameObject != body.gameObject))
                    {
                        bool overlaps = own.Bounds.Overlaps(trigger.Bounds);
                        // Only OnTriggerEnter2D is sent here; Unity also sends OnTriggerStay2D
                        // while the overlap lasts and OnTriggerExit2D when it ends, and this stub
                        // sends neither.
                        if (overlaps && touching.Add((own, trigger)))
                        {
                            foreach (MonoBehaviour b in trigger.GetComponents<MonoBehaviour>())
                            {
                                Messages.Send(b, "OnTriggerEnter2D", own);
                            }
                            foreach (MonoBehaviour b in own.GetComponents<MonoBehaviour>())
                            {
                                Messages.Send(b, "OnTriggerEnter2D", trigger);
                            }
                        }
                        else if (!overlaps)
                        {
                            touching.Remove((own, trigger));
                        }
                    }
                }
            }
        }
    }

    #endregion
}
