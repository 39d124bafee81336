/*
 * Represents one location marker on a map, linking the map icon, the deck of events behind the
 * location and, when there is one, an event cell on the map grid. Init assigns a sequential id and
 * registers the instance in a static lookup, and destruction removes it from that lookup. Each
 * UpdateLocation call, given a position, activates the location once that position comes within
 * range. Activation shows the icon and, for moving locations, picks a heading; later calls then
 * move the location. Visiting and disabling are forwarded to the map's event cell when there is
 * one.
 */
using System.Collections.Generic;
using UnityEngine;
using Swing.ELRIVIO;

namespace Swing.ELRIVIO
{
    public class LocationGraphic : MonoBehaviour
    {
        public Deck deck;
        public Deck monoDeck;
        public LocationTemplate template;

        [ReadOnly]
        public MapIcon icon;
        [ReadOnly]
        public Vector2 mapPosition;
        [ReadOnly]
        public int eventCellX, eventCellY;
        [ReadOnly]
        public bool hasEventCell;
        private System.Action<LocationGraphic> onClick;
        private Map map;
        private bool visited = false;
        private bool persistentPick = true;
        /// <summary>
        /// idGiver only grows, and clearing the lookup does not reset it, so ids stay unique after
        /// a clear.
        /// </summary>
        public int id; public static int idGiver = 0;
        private bool appearAtRange = true;
        public float activeRange = 10;
        private bool activated = false;

        public bool moving;
        public float movingSpeed;
        public bool destroyOnVisit;

        private Vector2 direction;

        private static Dictionary<int, LocationGraphic> locationFinder = new Dictionary<int, LocationGraphic>();
            
        /// <summary>
        /// Returns null for an id that was never registered or whose object has been destroyed.
        /// </summary>
        public static LocationGraphic GetLocationGraphic(int _id){
            LocationGraphic ret;
            bool success = locationFinder.TryGetValue (_id, out ret);
            return success ? ret : null;
        }

        public static void ClearLocationGraphics(){
            locationFinder.Clear ();
        }

        private void OnDestroy(){
            locationFinder.Remove (id);
        }

        /// <summary>
        /// With persistent picking, the first call draws once from the deck and caches the result
        /// as monoDeck, so later calls return the same id.
        /// </summary>
        public int DeckId(){
            if (persistentPick) { 
                if (monoDeck == null) {
                    EntryPointData pickedData = deck.Pick ().GetData ();
                    if (pickedData is Deck) {
                        monoDeck = (Deck)pickedData;
                        // Only a location with an event cell stores the pick on its cell.
                        if (hasEventCell)
                            map.SetPersistentEvent (eventCellX, eventCellY, monoDeck);
                        return monoDeck.id;
                    } else {
                        Debug.LogError ("Normal deck used as MonoDeck");
                        return deck.id;
                    }
                } else {
                    return monoDeck.id;
                }
            }
            return deck.id;
        }

        public int GetOriginalDeckId(){
            return deck.id;
        }

        public int Init(LocationTemplate _template, MapIcon _icon, System.Action<LocationGraphic> _onClickLocation, Vector2 _mapPosition, Map _map, int _eventCellX, int _eventCellY, bool _hasEventCell){
            id = idGiver++;
            locationFinder.Add (id, this);
            deck = _template.GetDeck();
            onClick = _onClickLocation;
            mapPosition = _mapPosition;
            map = _map;
            hasEventCell = _hasEventCell;
            // The cell coordinates keep their previous values when there is no event cell.
            if(hasEventCell){
                eventCellX = _eventCellX;
                eventCellY = _eventCellY;
            }
            persistentPick = _template.persistentPick;

            appearAtRange = _template.appearAtRange;
            activeRange = _template.activeRange;

            moving = _template.moving;
            movingSpeed = _template.movingSpeed;
            destroyOnVisit = _template.destroyOnVisit;

            icon = _icon;
            // Range-triggered icons start hidden only for locations tied to an event cell.
            if(appearAtRange && _hasEventCell)
                icon.SetInvisible();
            return id;
        }

        public void UpdateMovement(){
            mapPosition += direction * movingSpeed * Time.deltaTime;
            // The position is tracked in map coordinates and converted to world space relative to
            // the map's transform.
            transform.position = (Vector2)map.transform.position + map.MapToWorldCoordinates(mapPosition);
        }

        public void Visit(){
            visited = true;
            if (hasEventCell) {
                map.VisitEventCell (eventCellX, eventCellY);
            }
            if (destroyOnVisit) {
                map.DisableLocation (this);
            }
        }

        public void Disable(){
            if (hasEventCell)
                map.DisableEventCell (eventCellX, eventCellY);
            icon.gameObject.SetActive (false);
        }

        public void UpdateLocation(Vector2 position) {
            if (!activated) {
                if (appearAtRange || moving) {
                    // Activation happens once; after that, the distance is no longer checked.
                    if (Vector2.Distance (position, mapPosition) < activeRange) {
                        activated = true;
                        if (appearAtRange) {
                            // The Appear argument is true when the range is at least 8.
                            icon.Appear (activeRange >= 8f);
                        }
                        if (moving) {
                            // The heading aims at a random point within 8 units of the trailer's
                            // map position on each axis, and it is fixed at activation.
                            Vector2 targetPoint = map.trailer.mapPosition + Vector2.right * Toolkit.xxHashRandom.Range(-8f,8f,Toolkit.GetRandomIterator()) + Vector2.up * Toolkit.xxHashRandom.Range(-8f,8f,Toolkit.GetRandomIterator());
                            direction = (targetPoint - mapPosition).normalized;	
                        }
                    }
                }
            } else {
                if (moving) {
                    UpdateMovement ();	
                }
            }
        }

        public void Reveal() {
            // Reveal and Unreveal only touch the icon before activation, so they cannot hide a
            // location that is already active.
            if (!activated) {
                icon.Appear (true);
            }
        }

        public void Unreveal() {
            if(!activated)
                icon.Disappear ();
        }
    }
}
