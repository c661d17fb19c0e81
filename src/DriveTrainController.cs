using UnityEngine;

using agxDriveTrain;
using agxPowerLine;

namespace VehicleDynamics
{
    /// <summary>
    /// Base of a vehicle's drive train: the engine's power line, the RPM needle and the speed.
    /// </summary>
    public abstract class DriveTrainController : MonoBehaviour
    {
        [SerializeField]
        protected float _minRPM = 800.0f;
        [SerializeField]
        protected float _maxRPM = 2000.0f;

        /// <summary>
        /// Seconds the RPM needle takes to close most of the gap to desiredRPM. Larger is slower.
        /// </summary>
        [SerializeField]
        protected float rpmAnimModifier = 1.0f;

        /// <summary>
        /// Top speed in km/h, the speed that normalizes to 1.
        /// </summary>
        [SerializeField]
        protected float _maxSpeed = 5.5f;

        protected PowerLine _powerLine;
        protected CombustionEngine _combustionEngine;
        protected CombustionEngineParameters _engineParameters;

        protected float desiredRPM;
        public float customRPM;

        /// <summary>
        /// Total mass of the vehicle's rigid bodies, in kg.
        /// </summary>
        public float mass;

        private bool _initialized = false;

        private void Start()
        {
            _initialized = Initialize();
        }

        private void Update()
        {
            OnUpdate();
            CalculateCustomRPM();
        }

        public virtual void InjectDependencies(ComponentBasedModel.IContainer container)
        {
        }

        protected virtual bool Initialize()
        {
            _engineParameters = new CombustionEngineParameters();
            return true;
        }

        protected agxSDK.Simulation GetSimulation()
        {
            return AGXUnity.Simulation.Instance.Native;
        }

        public bool IsEngineStarted()
        {
            return _combustionEngine != null && _combustionEngine.getEnable();
        }

        public bool IsWorking()
        {
            return _initialized && IsEngineStarted();
        }

        /// <summary>
        /// Current speed over the top speed, from 0 to 1.
        /// </summary>
        public float GetNormalizedSpeed()
        {
            return Mathf.Clamp01(GetCurrentSpeed() / _maxSpeed);
        }

        protected void CalculateMass()
        {
            mass = 0.0f;
            foreach (var body in gameObject.GetComponents<AGXUnity.RigidBody>())
            {
                mass += body.Mass;
            }
        }

        public abstract void OnUpdate();
        public abstract void StartEngine(bool enable);
        public abstract void SetBrake(float value);
        protected abstract void CalculateCustomRPM();
        public abstract float GetCurrentSpeed();
    }
}
