/*
 * A rune icon that can be clicked or dragged. Init looks up the rune by its lowercased symbol and
 * turns the icon to the index of that meaning. A click cycles through the meanings and turns the
 * icon with them. After OnBeginDrag, Update makes the icon follow the mouse, and the next
 * OnPointerUp fires OnDrop. The manager must be set before any pointer call, because each handler
 * reports to it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    public class RunePicto : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler
    {
        Rune rune;
        int state = 0;
        /// <summary>
        /// -1 means the picto is being dragged; 0 means the press started with the left button that
        /// frame; 1 means any other press.
        /// </summary>
        int mouseDown = -1;
        RectTransform rectTransform;
        public Image img;
        public Action OnDrop;
        public Action ActionOnBeginDrag;
        public RunePanel manager;
        bool clicking;

        public void Init(string _symbol)
        {
            rectTransform = GetComponent<RectTransform>();
            img = transform.GetChild(0).GetComponent<Image>();

            // An unknown symbol is logged and leaves the picto without a rune.
            if (!Rune.finder.ContainsKey(_symbol.ToLower()))
            {
                Debug.LogError("Couldn't find " + _symbol);
                return;
            }
                

            // The dictionary is looked up with the lowercased symbol, but the meaning search below
            // uses the symbol as given.
            rune = Rune.finder[_symbol.ToLower()];
            
            RefreshRotation(_symbol);
            if(rune.sprite != null)
            {
                img.sprite = rune.sprite;
            }
        }

        void RefreshRotation()
        {
            // 4 / rune.meanings.Length is integer division. With 4 meanings each step turns 90
            // degrees; with 2 meanings each step turns 180.
            transform.eulerAngles = Vector3.forward * 90 * state * (4 / rune.meanings.Length);
        }

        void RefreshRotation(string _meaning)
        {
            // If no meaning matches, state stays at its current value; if several match, the last
            // one is used.
            for (int i = 0; i < rune.meanings.Length; i++)
            {
                if(_meaning == rune.meanings[i])
                {
                    state = i;
                }
            }
            RefreshRotation();
        }

        public void Update()
        {
            if (mouseDown == -1 && clicking)
            {
                // Runs only between a drag start and release. z is reset to 0 after converting the
                // screen point.
                transform.position = manager.UICamera.ScreenToWorldPoint(Input.mousePosition);
                Vector3 pos = rectTransform.anchoredPosition3D;
                pos.z = 0;
                rectTransform.anchoredPosition3D = pos;
            }
        }

        public void OnPointerDown()
        {
            manager.dragging = true;
            mouseDown = Input.GetMouseButtonDown(0) ? 0 : 1;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            clicking = true;
        }

        public void OnPointerUp()
        {
            if(mouseDown > -1)
            {
                // Mathf.Repeat wraps the index, so going back from state 0 with 4 meanings gives
                // 3.
                state = (int)Mathf.Repeat(state + (mouseDown == 0 ? 1 : -1), rune.meanings.Length);
                RefreshRotation();
            } else if (OnDrop != null)
            {
                OnDrop();
            }
            GetComponent<CanvasGroup>().blocksRaycasts = true;
            clicking = false;
            manager.dragging = false;
        }

        public void OnBeginDrag(PointerEventData data)
        {
            mouseDown = -1;
            if (ActionOnBeginDrag != null)
                ActionOnBeginDrag();
        }

        public void OnDrag()
        {
        }

        public void OnPointerEnter(PointerEventData e)
        {
            manager.RunePictoHover(this);
        }

        public void OnPointerExit(PointerEventData e)
        {
            if (!clicking)
                manager.RunePictoHover(null);
        }

        public string GetSymbol()
        {
            return rune.meanings[state];
        }
    }
}
