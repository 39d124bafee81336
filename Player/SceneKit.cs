using System;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// What the editor would have made: objects with components, prefabs kept under an inactive
    /// holder, and blank placeholders for art, sound and materials.
    /// </summary>
    public static class SceneKit
    {
        private static Transform prefabHolder;

        #region Objects

        /// <summary>A scene's root, inactive until the scene is wired, with the main camera and a canvas.</summary>
        public static GameObject SceneRoot(string _name, out Canvas _canvas)
        {
            GameObject root = Node(_name);
            root.SetActive(false);
            Add<Camera>(Node("Main Camera", root.transform).transform).tag = "MainCamera";
            _canvas = Add<Canvas>(UINode("Canvas", root.transform));
            return root;
        }

        /// <summary>A new object under a parent.</summary>
        public static GameObject Node(string _name, Transform _parent = null)
        {
            var go = new GameObject(_name);
            if (_parent != null)
            {
                go.transform.SetParent(_parent, false);
            }
            return go;
        }

        /// <summary>A new UI object (with a RectTransform) under a parent.</summary>
        public static RectTransform UINode(string _name, Transform _parent = null)
        {
            GameObject go = Node(_name, _parent);
            return go.AddComponent<RectTransform>();
        }

        /// <summary>Adds a component to the object of another one.</summary>
        public static T Add<T>(Component _on) where T : Component
        {
            return _on.gameObject.AddComponent<T>();
        }

        /// <summary>Adds a component to a new UI object.</summary>
        public static T UI<T>(string _name, Transform _parent) where T : Component
        {
            return UINode(_name, _parent).gameObject.AddComponent<T>();
        }

        /// <summary>A text under a parent.</summary>
        public static Text Label(string _name, Transform _parent, string _text = "")
        {
            Text t = UI<Text>(_name, _parent);
            t.text = _text;
            return t;
        }

        /// <summary>A button of that kind on an object, drawn by an image there.</summary>
        public static T ImageButton<T>(RectTransform _on) where T : Button
        {
            Image image = Add<Image>(_on);
            T button = Add<T>(_on);
            button.targetGraphic = image;
            return button;
        }

        /// <summary>A button with an image and a child text.</summary>
        public static Button NewButton(string _name, Transform _parent, string _label)
        {
            Button b = ImageButton<Button>(UINode(_name, _parent));
            Label("Text", b.transform, _label);
            return b;
        }

        /// <summary>A link prefab, laid over a word of a text: a TextButton drawn clear.</summary>
        public static TextButton LinkPrefab(string _name)
        {
            TextButton button = ImageButton<TextButton>(UIPrefab(_name));
            button.image.color = Color.clear;
            return button;
        }

        /// <summary>The holder of the prefabs: inactive, so that its objects never run.</summary>
        public static Transform Prefabs
        {
            get
            {
                if (prefabHolder == null)
                {
                    GameObject holder = Node("Prefabs");
                    holder.SetActive(false);
                    prefabHolder = holder.transform;
                }
                return prefabHolder;
            }
        }

        /// <summary>A new UI prefab kept for Instantiate.</summary>
        public static RectTransform UIPrefab(string _name)
        {
            return UINode(_name, Prefabs);
        }

        /// <summary>A new prefab kept for Instantiate.</summary>
        public static GameObject Prefab(string _name)
        {
            return Node(_name, Prefabs);
        }

        #endregion

        #region Placeholders

        public static Sprite BlankSprite(string _name)
        {
            return new Sprite { name = _name, texture = new Texture2D(4, 4) };
        }

        public static AudioClip Clip(string _name, float _length = 1f)
        {
            return AudioClip.Create(_name, _length);
        }

        public static Material Mat(string _name)
        {
            var m = new Material(Shader.Find(_name));
            m.name = _name;
            m.SetFloat("_CrossFadeSpread", 0.1f);
            return m;
        }

        public static AnimationCurve Linear()
        {
            return AnimationCurve.Linear(0, 0, 1, 1);
        }

        public static T Asset<T>(string _name, Action<T> _fill = null) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = _name;
            _fill?.Invoke(asset);
            return asset;
        }

        #endregion
    }
}
