/*
 * Wobbles the object's local position around the spot captured in Start, using the sine of a
 * separately drifting clock for x and for y. Each clock's rate does a random walk inside the speed
 * bounds, so the shake speeds up and slows smoothly. Disabling the component returns the object to
 * the start position.
 */
using UnityEngine;

namespace Swing.ELRIVIO {
    public class CameraNoise : MonoBehaviour
    {
        public Vector3 noiseScaling;
        public Vector3 startPosition;
        private Vector3 offset;
        public class VaryingValue
        {
            float variationSpeed = 0;
            float variationTime = 0;
            public void UpdateCustom(float _accelMin, float _accelMax, float _speedMin, float _speedMax, float _deltaTime)
            {
                // Speed starts at 0, but the clamp lifts it to speedMin on the first update. The
                // clock then advances by speed times frame time.
                variationSpeed += Random.Range(_accelMin, _accelMax) * _deltaTime;
                variationSpeed = Mathf.Clamp(variationSpeed, _speedMin, _speedMax);
                variationTime += variationSpeed * _deltaTime;
            }

            public float Time
            {
                get { return variationTime; }
            }
        }


        public float variationAccelMin = -1;
        public float variationAccelMax = 1;

        public float variationSpeedMin = 0.5f;
        public float variationSpeedMax = 2f;

        VaryingValue xVariator = new VaryingValue();
        VaryingValue yVariator = new VaryingValue();

        // Start is called before the first frame update
        void Start()
        {
            startPosition = transform.localPosition; 
        }

        // Update is called once per frame
        void Update()
        {
            xVariator.UpdateCustom(variationAccelMin, variationAccelMax, variationSpeedMin, variationSpeedMax, Time.deltaTime);
            yVariator.UpdateCustom(variationAccelMin, variationAccelMax, variationSpeedMin, variationSpeedMax, Time.deltaTime); 

            // The 2-radian shift keeps y out of phase with x. Each sine lies in [-1,1], so
            // noiseScaling sets the peak offset per axis, and z stays 0.
            offset = new Vector3(Mathf.Sin(xVariator.Time), Mathf.Sin(yVariator.Time + 2), 0);
            transform.localPosition = startPosition + Vector3.Scale(offset, noiseScaling);
        }


        private void OnDisable()
        {
            offset = Vector3.zero;
            transform.localPosition = startPosition + Vector3.Scale(offset,noiseScaling);
        }

    }
}
