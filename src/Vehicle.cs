using UnityEngine;

namespace VehicleDynamics.ComponentBasedModel
{
    public interface IContainer
    {
        T GetVehicleComponent<T>();
    }

    /// <summary>
    /// The vehicle's container: it hands itself to the drive train so that it can find the other vehicle components.
    /// </summary>
    public class Vehicle : MonoBehaviour, IContainer
    {
        private void Awake()
        {
            GetComponent<DriveTrainController>().InjectDependencies(this);
        }

        public T GetVehicleComponent<T>()
        {
            return GetComponent<T>();
        }
    }
}
