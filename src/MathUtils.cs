namespace SimulationSystem
{
    public static class MathUtils
    {
        /// <summary>
        /// Maps value linearly from min..max onto outMin..outMax, without clamping. From 1..5 onto 0..1, 4 gives 0.75.
        /// </summary>
        public static float Scale(float value, float min, float max, float outMin, float outMax)
        {
            return outMin + (value - min) * (outMax - outMin) / (max - min);
        }
    }
}
