// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform, the hierarchy of
// game objects with local and world positions. Layout is not computed: rect fields are stored.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Position, rotation and scale of an object, and its place among its parent's children.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentField;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentField; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int _index)
        {
            return children[_index];
        }

        public Transform FindChild(string _name)
        {
            return children.FirstOrDefault(c => c.name == _name);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        #region Hierarchy

        public void SetParent(Transform _parent)
        {
            SetParent(_parent, true);
        }

        /// <summary>Moves the object under another parent, keeping its world placement when asked.</summary>
        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            if (_parent == parentField)
            {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentRaw(_parent);
            if (_worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parentField != null ? parentField.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (!wasActive && gameObject.activeInHierarchy)
            {
                gameObject.ActivateTree();
            }
            else if (wasActive && !gameObject.activeInHierarchy)
            {
                foreach (Behaviour b in gameObject.TreeComponents().OfType<Behaviour>().Where(b => b.onEnableCalled).ToList())
                {
                    b.Disabled();
                }
            }
        }

        private static float Div(float _a, float _b)
        {
            return _b == 0f ? _a : _a / _b;
        }

        internal void SetParentRaw(Transform _parent)
        {
            if (parentField != null)
            {
                parentField.children.Remove(this);
            }
            parentField = _parent;
            if (_parent != null)
            {
                _parent.children.Add(this);
            }
        }

        internal void CopyLocalFrom(Transform _source)
        {
            localPosition = _source.localPosition;
            localRotation = _source.localRotation;
            localScale = _source.localScale;
            if (this is RectTransform rt && _source is RectTransform src)
            {
                rt.CopyRectFrom(src);
            }
        }

        /// <summary>
        /// A root object always reports index 0 here, whereas Unity gives its position among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex()
        {
            return parentField == null ? 0 : parentField.children.IndexOf(this);
        }

        /// <summary>
        /// For a root object this does nothing here, whereas Unity reorders it among the scene's
        /// root objects.
        /// </summary>
        public void SetSiblingIndex(int _index)
        {
            if (parentField == null)
            {
                return;
            }
            List<Transform> list = parentField.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(_index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public bool IsChildOf(Transform _parent)
        {
            for (Transform t = this; t != null; t = t.parentField)
            {
                if (t == _parent)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region World space

        public Vector3 position
        {
            get { return parentField == null ? localPosition : parentField.TransformPoint(localPosition); }
            set { localPosition = parentField == null ? value : parentField.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentField == null ? localRotation : parentField.rotation * localRotation; }
            set { localRotation = parentField == null ? value : parentField.rotation.inverse * value; }
        }

        /// <summary>
        /// The parent and local scales are multiplied component by component, ignoring rotation;
        /// Unity's lossyScale also takes a rotated parent's skew into account.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 _p)
        {
            return position + rotation * Vector3.Scale(lossyScale, _p);
        }

        public Vector3 InverseTransformPoint(Vector3 _p)
        {
            Vector3 s = lossyScale;
            Vector3 v = rotation.inverse * (_p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        #endregion
    }

    /// <summary>A transform for UI: anchors, pivot and size are stored as set; rect follows from them.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        internal void CopyRectFrom(RectTransform _source)
        {
            anchorMin = _source.anchorMin;
            anchorMax = _source.anchorMax;
            pivot = _source.pivot;
            sizeDelta = _source.sizeDelta;
        }

        private Vector2 ParentSize
        {
            get { return parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height); }
        }

        /// <summary>The position of the pivot relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference(); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z) + (Vector3)AnchorReference(); }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        private Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p))
            {
                return Vector2.zero;
            }
            Rect pr = p.rect;
            Vector2 lo = new Vector2(pr.x + pr.width * anchorMin.x, pr.y + pr.height * anchorMin.y);
            Vector2 hi = new Vector2(pr.x + pr.width * anchorMax.x, pr.y + pr.height * anchorMax.y);
            return lo + Vector2.Scale(hi - lo, pivot);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void GetWorldCorners(Vector3[] _corners)
        {
            Rect r = rect;
            _corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            _corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            _corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            _corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
