/*
 * A trigger area that reports each distinct object entering it through onTrigger, once, and
 * remembers it; Empty destroys every remembered object and forgets them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class CapsuleZone : MonoBehaviour
    {
        public System.Action<GameObject> onTrigger;
        List<GameObject> knownObjects = new List<GameObject>();

        private void OnTriggerEnter2D(Collider2D col)
        {
            // An object that leaves and re-enters is not reported again until Empty.
            if (!knownObjects.Contains(col.gameObject))
            {
                onTrigger?.Invoke(col.gameObject);
                knownObjects.Add(col.gameObject);
            }
        }

        public void Empty()
        {
            foreach (GameObject g in knownObjects)
            {
                Destroy(g);
            }
            knownObjects.Clear();
        }
    }
}
