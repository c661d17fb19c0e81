// Stand-in for the AGX Dynamics physics engine, which is not on these machines. It holds only the
// members this project calls and records what it is told; it simulates nothing.
using System.Collections.Generic;

namespace agx
{
    public class RigidBody
    {
    }

    /// <summary>A direction; nothing here reads its components.</summary>
    public struct Vec3
    {
        /// <summary>
        /// Z_AXIS gives a zero vector in this stub, whereas AGX gives the unit vector along z.
        /// </summary>
        public static Vec3 Z_AXIS() => new Vec3();
    }

    /// <summary>The rotation that takes one direction onto another.</summary>
    public struct Quat
    {
        public Quat(Vec3 from, Vec3 to)
        {
        }
    }

    public class Frame
    {
        public void setLocalRotate(Quat rotation)
        {
        }
    }

    public struct RangeReal
    {
        public double Lower { get; }
        public double Upper { get; }

        public RangeReal(double lower, double upper)
        {
            Lower = lower;
            Upper = upper;
        }
    }

    public class Motor1D
    {
        private bool _enable;
        private double _speed;
        private RangeReal _forceRange;

        public void setEnable(bool enable) => _enable = enable;
        public bool getEnable() => _enable;
        public void setSpeed(double speed) => _speed = speed;
        public double getSpeed() => _speed;
        public void setForceRange(RangeReal forceRange) => _forceRange = forceRange;
        public RangeReal getForceRange() => _forceRange;
    }

    public class Constraint
    {
        public Hinge asHinge() => this as Hinge;
    }

    public class Hinge : Constraint
    {
        private readonly Motor1D _motor = new Motor1D();

        /// <summary>
        /// The body and frame are ignored here, unlike AGX, where the hinge's axis is placed by
        /// them.
        /// </summary>
        public Hinge(RigidBody body, Frame frame)
        {
        }

        public Motor1D getMotor1D() => _motor;
    }
}

namespace agxSDK
{
    public class Simulation
    {
        private readonly List<object> _added = new List<object>();

        /// <summary>Everything added, in order.</summary>
        public IReadOnlyList<object> Added => _added;

        public void add(agxPowerLine.PowerLine powerLine) => _added.Add(powerLine);
        public void add(agx.Constraint constraint) => _added.Add(constraint);
    }
}

namespace agxPowerLine
{
    /// <summary>A power line part. It starts disabled until setEnable(true).</summary>
    public class Unit
    {
        private bool _enable;

        public void setEnable(bool enable) => _enable = enable;
        public bool getEnable() => _enable;

        private readonly List<Unit> _connections = new List<Unit>();

        /// <summary>The units this one is connected to, read by the tests.</summary>
        public IReadOnlyList<Unit> Connections => _connections;

        public void connect(Unit other)
        {
            _connections.Add(other);
            other._connections.Add(this);
        }

        public void disconnect(Unit other)
        {
            _connections.Remove(other);
            other._connections.Remove(this);
        }

        public void disconnectAll()
        {
            foreach (Unit other in _connections.ToArray())
            {
                disconnect(other);
            }
        }
    }

    public class PowerLine
    {
        private readonly List<Unit> _units = new List<Unit>();

        public void add(Unit unit) => _units.Add(unit);
        public void remove(Unit unit) => _units.Remove(unit);
        public bool contains(Unit unit) => _units.Contains(unit);
    }

    public class RotationalDimension
    {
        private readonly agx.RigidBody _body = new agx.RigidBody();

        public agx.RigidBody getOrReserveBody() => _body;
        public agx.Vec3 getWorldDirection() => agx.Vec3.Z_AXIS();
    }

    public class Shaft : Unit
    {
        private readonly RotationalDimension _dimension = new RotationalDimension();

        public RotationalDimension getRotationalDimension() => _dimension;
    }

    public class RotationalActuator : Unit
    {
        public RotationalActuator(agx.Hinge hinge)
        {
        }
    }
}

namespace agxDriveTrain
{
    using agxPowerLine;

    public class CombustionEngineParameters
    {
    }

    public class CombustionEngine : Unit
    {
        private double _throttle;

        public CombustionEngine(CombustionEngineParameters parameters)
        {
        }

        public void setThrottle(double throttle) => _throttle = throttle;
        public double getThrottle() => _throttle;
    }

    public class TorqueConverter : Unit
    {
    }

    public class Differential : Unit
    {
        public void setLock(bool locked)
        {
        }
    }

    public class DryClutch : Unit
    {
        private bool _engage;

        /// <summary>
        /// In this stub the torque capacity, time constant, auto lock, manual mode and lock setters
        /// drop their values, while AGX's DryClutch keeps and uses them; only engage is stored.
        /// </summary>
        public void setTorqueCapacity(double capacity)
        {
        }

        public void setTimeConstant(double timeConstant)
        {
        }

        public void setAutoLock(bool autoLock)
        {
        }

        public void setManualMode(bool manual)
        {
        }

        public void setLock(bool locked)
        {
        }

        public void setEngage(bool engage) => _engage = engage;
        public bool getEngage() => _engage;
    }

    public class Gear : Unit
    {
        private double _gearRatio;

        public void setGearRatio(double gearRatio) => _gearRatio = gearRatio;
        public double getGearRatio() => _gearRatio;
    }
}
