using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Swing.ELRIVIO
{
    // A UI zone that raises events when the pointer enters or leaves it
    public class UIZone : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Both actions are optional. With no subscriber the pointer event is ignored.
        /// </summary>
        public Action onPointerEnter;
        public Action onPointerExit;
		
        public void OnPointerEnter(PointerEventData _ped)
        {
            onPointerEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData _ped)
        {
            onPointerExit?.Invoke();
        }
    }
}
