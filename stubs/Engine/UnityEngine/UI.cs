// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// buttons, texts, images, canvas groups and layout components store what is set and draw
// nothing; clicks and pointer events are sent by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor = 1f;

        public Rect pixelRect
        {
            get { return new Rect(0, 0, Screen.width, Screen.height); }
        }

        /// <summary>Lays out the canvases: nothing to do, as layout is not computed here.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    /// <summary>Fades and blocks the UI below it; the host's clicks respect interactable and blocksRaycasts.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public sealed class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    /// <summary>A list of listeners called in order; a copy (Instantiate) keeps the same listeners.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction _call)
        {
            listeners.Add(_call);
        }

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToList())
            {
                a();
            }
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy.listeners = listeners.ToList();
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>A pointer event that the host sends: its screen position.</summary>
    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData _eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData _eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData _eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData _eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData _eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData _eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData _eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData _eventData);
    }

    /// <summary>What the event system decides: whether an object can take pointer events now.</summary>
    public static class ExecuteEvents
    {
        /// <summary>Active, and no CanvasGroup above it blocks raycasts.</summary>
        public static bool CanReceive(GameObject _target)
        {
            if (_target == null || !_target.activeInHierarchy)
            {
                return false;
            }
            for (Transform t = _target.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.blocksRaycasts)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Sends a pointer event to every handler of that kind on the object.</summary>
        public static bool Execute<T>(GameObject _target, PointerEventData _data, Action<T, PointerEventData> _call) where T : IEventSystemHandler
        {
            return CanReceive(_target) && Send(_target, _data, _call);
        }

        /// <summary>Sends a pointer event to the object's handlers without a raycast, as to an object being dragged.</summary>
        public static bool Send<T>(GameObject _target, PointerEventData _data, Action<T, PointerEventData> _call) where T : IEventSystemHandler
        {
            T[] handlers = _target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
            foreach (T h in handlers)
            {
                try
                {
                    _call(h, _data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Length > 0;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn in the UI: a colour and a material, never drawn here.</summary>
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField]
        private Material materialField;

        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform ?? gameObject.ReplaceTransform(); }
        }

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public virtual Material material
        {
            get { return materialField ?? (materialField = new Material(Shader.Find("UI/Default"))); }
            set { materialField = value; }
        }

        public virtual Material materialForRendering
        {
            get { return material; }
        }

        public virtual void SetAllDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public void CrossFadeAlpha(float _alpha, float _duration, bool _ignoreTimeScale)
        {
            color = new Color(color.r, color.g, color.b, _alpha);
        }

        /// <summary>Never called here: the stand-in builds no meshes.</summary>
        protected virtual void OnPopulateMesh(VertexHelper _vh)
        {
        }
    }

    public sealed class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite;
        public Type type;
        public float fillAmount = 1f;

        public void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    /// <summary>A text: the string is kept; no glyphs are laid out.</summary>
    public class Text : Graphic
    {
        [SerializeField]
        private string textField = "";

        public Font font;
        public int fontSize = 14;

        public virtual string text
        {
            get { return textField; }
            set { textField = value ?? ""; }
        }

        public TextGenerator cachedTextGenerator
        {
            get { return null; }
        }

        public TextGenerator cachedTextGeneratorForLayout
        {
            get { return null; }
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    /// <summary>The glyph layout of a text: empty, as nothing is laid out here.</summary>
    public class TextGenerator
    {
        public IList<UIVertex> verts = new List<UIVertex>();
        public IList<UILineInfo> lines = new List<UILineInfo>();

        public int vertexCount
        {
            get { return verts.Count; }
        }

        public int lineCount
        {
            get { return lines.Count; }
        }
    }

    public class VertexHelper
    {
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
    }

    /// <summary>A control the player can use; the host's presses respect interactable.</summary>
    public class Selectable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white };
        public Graphic targetGraphic;

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        public virtual void OnPointerEnter(PointerEventData _eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData _eventData)
        {
        }

        /// <summary>Interactable itself and under every CanvasGroup above it.</summary>
        public bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Whether a click of the host reaches this button now.</summary>
        public bool Pressable
        {
            get { return isActiveAndEnabled && IsInteractable() && ExecuteEvents.CanReceive(gameObject); }
        }

        /// <summary>A pointer click, as the event system sends it: nothing when the button can't be used; an exception is logged.</summary>
        public bool Press()
        {
            if (!Pressable)
            {
                return false;
            }
            try
            {
                onClick.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public float horizontalNormalizedPosition;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minHeight = -1f;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public bool childForceExpandHeight = true;
        public bool childControlWidth = true;
        public bool childControlHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : MonoBehaviour
    {
    }
}
