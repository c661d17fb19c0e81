using UnityEngine;

namespace VehicleDynamics.AGX
{
    public class ExcavatorController : MonoBehaviour
    {
        /// <summary>
        /// The hydraulic lock lever. While locked, the machine does not answer its sticks.
        /// </summary>
        public bool hydraulicLocked;

        public bool IsHydraulicLocked()
        {
            return hydraulicLocked;
        }
    }
}
