using System;
using UnityEngine;

namespace 꿼
{
    /// <summary>
    /// The opponent's car state as the real-time connection last delivered it: its flags and its
    /// steering angle.
    /// </summary>
    public class RtmPlayerSync : MonoBehaviour
    {
        [Flags]
        public enum ft
        {
            // brake light
            꿲 = 1,
            // shock warning
            꿺 = 2,
            // shock target
            뀀 = 4,
        }

        private ft flags;
        private float steering;

        public bool 꿼(ft flag)
        {
            return (flags & flag) != 0;
        }

        public float 꿺()
        {
            return steering;
        }

        /// <summary>Called by the connection with each state update.</summary>
        public void Deliver(ft state, float steeringAngle)
        {
            flags = state;
            steering = steeringAngle;
        }
    }
}
