using UnityEngine;

namespace Swing.ELRIVIO
{
    // Handles being on the map, following destination, speeds, etc
    public class Trailer : MonoBehaviour
    {
        private              LocationGraphic locationTarget;               // The actual Location object that the trailer is targeting
        private              Vector2         mapTarget;
        public               Map             map;
        public               SpriteRenderer  crossTarget;                  // The visual cue for the position where the trailer is heading to, in worldspace
        public               MapPath         mapPath;
        [ReadOnly] public    Vector2         mapPosition;                  // In abstract map coordinates
        public               float           baseTrailerSpeed;             // The base speed of the caravan, in map units per realtime second
        public               bool            stopped;
        public               bool            soonArriving;
        private              float           terrainSpeedModifier = 1.0f;  // The speed modifier of the terrain the caravan is passing
        private              float           caravanSpeedModifier = 1.0f;  // The speed modifier of the caravan, usually from perks, upgrades, or repairs
        public               float           realtimeHourDuration = 10.0f; // The realtime duration, in sec, of 1 hour
        public               float           totalTravelTime      = 0.0f;
        public               float           totalTravelDistance  = 0.0f;
        public               float           travelTimeAtLastEncounter = 0.0f;
        public               float           travelTimeAtLastLocation  = 0.0f;

        /// <summary>
        /// Product of three factors, so a modifier of 0 halts the trailer and negative values would
        /// move it away from the target. Example: base 2, terrain 0.5, caravan 1.5 gives 1.5 map
        /// units per second.
        /// </summary>
        public float TrailerSpeed()
        {
            return baseTrailerSpeed * terrainSpeedModifier * caravanSpeedModifier;
        }

        public float TravelTimeSinceLastEncounter => totalTravelTime - travelTimeAtLastEncounter;
        public float TravelTimeSinceLastLocation => totalTravelTime - travelTimeAtLastLocation;

        /// <summary>
        /// Call once per frame. The out value is game hours elapsed this frame, and it stays 0
        /// whenever the trailer is not moving.
        /// </summary>
        public void UpdateTrailer(out float _elapsedTime)
        {
            _elapsedTime = 0.0f;

            var target = mapTarget;

            if (locationTarget != null) 
            {
                target = locationTarget.mapPosition;

                // A moving location changes the endpoint each frame, so the path is rebuilt to
                // keep it aimed at the location.
                if (locationTarget.moving)
                {
                    mapPath.BuildPath(mapPosition, target);
                }
            }

            var distance = Vector2.Distance(mapPosition, target);

            // The 0.01 tolerance stops endless tiny steps around the target. Anything nearer
            // counts as arrival.
            if (distance > 0.01f)
            {
                stopped = false;

                // Move the trailer towards the target, at its current speed
                var distanceSinceLastUpdate = Mathf.Min(distance, TrailerSpeed() * Time.deltaTime);

                // The step is clamped to the remaining distance, so the trailer never overshoots
                // the target.
                var posInDir = mapPosition + (target - mapPosition).normalized * distanceSinceLastUpdate;

                // The position is committed only if the map knows that point. The terrain modifier
                // read here applies from the next frame on.
                if (map.GetPositionInfo(posInDir, out var zoneInfo))
                {
                    mapPosition = posInDir;

                    terrainSpeedModifier = zoneInfo.GetTravelSpeedModifier();
                }
                else
                {
                    // If we fail to get the [posInDir] position info (aka, we're walking out of map, we stop walking
                    mapTarget      = mapPosition;
                    locationTarget = null;
                    stopped        = true; // We stop here
                }

                RefreshPosition();
                // Receives the distance measured before this frame's step.
                mapPath.UpdatePath(distance);

                // Increment Distance and Times traveled
                totalTravelDistance += distanceSinceLastUpdate;
                // Time is still counted on the frame the trailer leaves the map and stops.
                totalTravelTime     += Time.deltaTime;

                // Increment Real-world Global game Time Value (in realtimeHourDuration second(s) per hour at speed 1, default)
                _elapsedTime = Time.deltaTime / realtimeHourDuration;

                // Uses the base speed, ignoring modifiers, so the threshold is base speed times
                // minimumTimeAfterLocation. Example: base 2 and minimum 3 give "soon arriving"
                // under 6 units. It is only true while heading to a location.
                soonArriving = distance < baseTrailerSpeed * map.minimumTimeAfterLocation && locationTarget != null;
            } 
            else if (!stopped)// When we arrive just once
            {
                // The stopped flag makes this arrival branch run once, until a new target restarts
                // movement.
                stopped = true;
                soonArriving = false;

                mapPosition = target;
                mapTarget   = mapPosition;

                RefreshPosition();

                if (locationTarget != null)
                {
                    mapTarget = mapPosition; // Make sur the target is set where the trailer is

                    travelTimeAtLastLocation = totalTravelTime;

                    // travelTimeAtLastLocation is set before the map is notified, so handlers see
                    // the since-location time as 0.
                    map.OnReachLocation(locationTarget);
                }

                locationTarget = null;

                crossTarget.enabled = false;

                _elapsedTime = 0.0f;
            }

            return;
        }

        private void RefreshPosition()
        {
            var finalPosition  = transform.position;
            var worldPosition  = map.MapToWorldCoordinates(mapPosition);
            finalPosition.x    = worldPosition.x;
            finalPosition.y    = worldPosition.y;
            transform.localPosition = finalPosition;
        }

        public void SetDestination(Vector2 destination)
        {
            mapTarget                    = destination;
            mapPath.BuildPath(mapPosition, mapTarget);
            crossTarget.enabled          = true;
            crossTarget.transform.localPosition = map.MapToWorldCoordinates(mapTarget);
            locationTarget               = null;
        }

        public void SetDestination(LocationGraphic location)
        {
            mapPath.BuildPath(mapPosition, location.mapPosition);
            crossTarget.enabled = false;
            locationTarget = location;
        }

        public void ResetTarget()
        {
            SetDestination(mapPosition);
        }

        /// <summary>
        /// silent has no effect here.
        /// </summary>
        public void SetSpeed(float speed, bool silent)
        {
            // Speed Modifiers Must be relative, aka goes from [-inf, +inf]
            // G(x) = x + 1 | H(x) = 1 / (1 - x)

            speed /= 4.0f;
            
            // The input is first divided by 4. Positive values grow the modifier linearly and
            // negative ones shrink it toward 0 without reaching it, so the modifier stays
            // positive. Example: 4 gives 2, -4 gives 0.5, 0 gives 1.
            caravanSpeedModifier = speed >= 0 
                ? speed + 1.0f 
                : 1.0f / (1.0f - speed);
        }

        public void ResetTravelTime()
        {
            travelTimeAtLastEncounter = totalTravelTime;
        }
    }
}
