using UnityEngine;

using agxDriveTrain;

namespace VehicleDynamics
{
    /// <summary>
    /// The excavator's gearbox: one AGX gear at the selected ratio, the engine speed wheel and the turtle mode switch.
    /// </summary>
    public class ExcavatorGearBox : MonoBehaviour
    {
        public float gearRatio = 1.0f;
        public float minGearRatio = 1.0f;
        public float maxGearRatio = 5.0f;

        /// <summary>
        /// Engine speed wheel position, 0 is the lowest.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float gearWheelValue;

        /// <summary>
        /// Turtle mode keeps the engine in the lower half of its RPM range.
        /// </summary>
        public bool turtleMode;

        public Gear AGXgear;

        public void Initialize()
        {
            AGXgear = new Gear();
            AGXgear.setGearRatio(gearRatio);
        }

        public bool IsTurtleModeActive()
        {
            return turtleMode;
        }
    }
}
