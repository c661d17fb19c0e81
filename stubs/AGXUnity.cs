// Stand-in for AGXUnity, the Unity components of AGX Dynamics, which is not on these machines. It
// holds only the members this project calls; a rigid body's mass and velocities are set by the
// host in place of the physics.
using UnityEngine;

namespace AGXUnity
{
    public class Constraint : MonoBehaviour
    {
        public agx.Constraint Native { get; } = new agx.Hinge(new agx.RigidBody(), new agx.Frame());

        public T GetInitialized<T>() where T : class => this as T;
    }

    public class RigidBody : MonoBehaviour
    {
        public float Mass { get; set; }
        public Vector3 LinearVelocity { get; set; }
        public Vector3 AngularVelocity { get; set; }
    }

    /// <summary>The scene's simulation: the one created last.</summary>
    public class Simulation : MonoBehaviour
    {
        public static Simulation Instance { get; private set; }

        public agxSDK.Simulation Native { get; } = new agxSDK.Simulation();

        public Simulation()
        {
            Instance = this;
        }
    }
}
