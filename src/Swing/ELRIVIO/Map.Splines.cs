/*
 * Declares spline-shaped map features as private types nested in Map: a base element holding an
 * array of 2D points, a road subtype, and a crossable branch split into river and frontier
 * subtypes. Every constructor has an empty body.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public partial class Map : MonoBehaviour
    {
        private class SplineElement
        {
            private Vector2[] points;

            public SplineElement()
            {

            }
        }

        private class Road : SplineElement
        {
            public Road()
            {

            }
        }

        private class Crossable : SplineElement
        {
            public Crossable()
            {

            }
        }

        private class River : Crossable
        {
            public River()
            {

            }
        }

        private class Frontier : Crossable
        {
            public Frontier()
            {

            }
        }

    }
}
