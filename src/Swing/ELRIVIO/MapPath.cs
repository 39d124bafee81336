/*
 * Lays marker sprites at a fixed spacing along a straight line in map coordinates and removes them
 * one by one as the walker nears the end. Markers are kept in order from the start. Each PathPoint
 * stores its distance to the end, and UpdatePath compares the remaining distance against the front
 * marker.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Swing.ELRIVIO
{
	public class MapPath : MonoBehaviour
	{
		//local
		public SpriteRenderer               pointPrefab;
		public float                        spacing;
		//refs
		public Map                          map;
		private List<PathPoint>             pathPoints = new List<PathPoint>();
		//count

		float buildPathDist;
		
		//--
		//main
		//--
		
		public void BuildPath(Vector2 start, Vector2 end) {
			DeletePath();
			pathPoints.Clear();
			
			buildPathDist = Vector2.Distance(start, end);
			
			Vector2 dir = (end - start).normalized;

			// Offsets the first marker by a phase taken from start.x + start.y. The double modulo
			// keeps the phase in [0, spacing) even when the sum is negative: spacing 2 and sum -3
			// gives -1, then 1.
			float p = ((start.x + start.y) % spacing + spacing) % spacing;
			
			while(p < buildPathDist) {
				SpriteRenderer marker = Instantiate(pointPrefab, map.MapToWorldCoordinates(start + dir * p), Quaternion.identity);
				marker.transform.SetParent(transform, false);

				// The marker's distance to the end, used by UpdatePath.
				PathPoint point = new PathPoint(marker.gameObject, buildPathDist - p);
				pathPoints.Add(point);

				p += spacing;
			}
		}
		
		public void DeletePath() {
			while(pathPoints.Count > 0) {
				pathPoints[0].Delete();
				pathPoints.RemoveAt(0);
			}
		}

		public void UpdatePath(float dist) {
			if(pathPoints.Count > 0) {
				// At most one marker is removed per call, so a large drop in distance clears the
				// markers over several calls.
				if(dist < pathPoints[0].distToTarget) {
					pathPoints[0].Delete();
					pathPoints.RemoveAt(0);
				}
			}
		}
		
		public class PathPoint
		{
			//private
			GameObject pathPoint;
			//public
			public float distToTarget;

			public PathPoint(GameObject _pathPoint, float _distToTarget) {
				pathPoint    = _pathPoint;
				distToTarget = _distToTarget;
			}

			public void Delete() {
				Destroy(pathPoint);
			}
		}
	}
}
