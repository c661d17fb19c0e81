/*
 * Keeps the sign of a sideways input as the steering direction, or zero while not steering.
 */
using UnityEngine;

namespace VehicleDynamics
{
    public class ExcavatorWheelsSteering : MonoBehaviour
    {
        /// <summary>
        /// +1 right, -1 left, 0 when not steering.
        /// </summary>
        public float steerDirection;

        public void SelectSteerDirection(float sidewaysInput, bool isSteering)
        {
            // Mathf.Sign gives +1 for a zero input.
            steerDirection = isSteering ? Mathf.Sign(sidewaysInput) : 0.0f;
        }
    }
}
