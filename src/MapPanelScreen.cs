/*
 * Sends the screen position of each pointer press to onClick, and does nothing while onClick is
 * unset.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class MapPanelScreen : MonoBehaviour, IPointerDownHandler {

	public Action<Vector2> onClick;

	public void OnPointerDown(PointerEventData p) {
		if(onClick != null)
			{ onClick(p.position); }
	}
}
