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
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;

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
        public bool ignoreParentGroups;
    }

    public sealed class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 _arg0);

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

        public void RemoveListener(UnityAction _call)
        {
            listeners.Remove(_call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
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

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> _call)
        {
            listeners.Add(_call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 _arg)
        {
            foreach (UnityAction<T0> a in listeners.ToList())
            {
                a(_arg);
            }
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent<T0>)MemberwiseClone();
            copy.listeners = listeners.ToList();
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    /// <summary>A pointer event that the host sends: its screen position.</summary>
    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 delta;
        public int button;
        public GameObject pointerEnter;
        public GameObject pointerDrag;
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

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData _eventData);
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
                if (g != null && g.enabled && g.ignoreParentGroups)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>Sends a pointer event to every handler of that kind on the object.</summary>
        public static bool Execute<T>(GameObject _target, PointerEventData _data, Action<T, PointerEventData> _call) where T : IEventSystemHandler
        {
            if (!CanReceive(_target))
            {
                return false;
            }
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
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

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

        public virtual void SetMaterialDirty()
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

    public abstract class MaskableGraphic : Graphic
    {
    }

    public sealed class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite;
        public Sprite overrideSprite;
        public Type type;
        public float fillAmount = 1f;
        public bool preserveAspect;

        public void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    /// <summary>A text: the string is kept; no glyphs are laid out.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string textField = "";

        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public float lineSpacing = 1f;
        public bool supportRichText = true;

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

        public float preferredHeight
        {
            get { return fontSize * lineSpacing * (1 + text.Count(c => c == '\n')); }
        }

        public float preferredWidth
        {
            get { return fontSize * 0.5f * text.Split('\n').Max(l => l.Length); }
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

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
        public Color pressedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f };
            }
        }
    }

    /// <summary>A control the player can use; the host's presses respect interactable.</summary>
    public class Selectable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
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
                if (g != null && g.enabled && g.ignoreParentGroups)
                {
                    break;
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

        /// <summary>A pointer click, as the event system sends it: nothing when the button can't be used.</summary>
        public bool Press()
        {
            if (!Pressable)
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public float horizontalNormalizedPosition;
        public float verticalNormalizedPosition;
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1f;
        public float minHeight = -1f;
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
        public float flexibleWidth = -1f;
        public float flexibleHeight = -1f;
    }

    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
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

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize;
        public Vector2 spacing;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform _layoutRoot)
        {
        }
    }
}
