/*
 * Tests the excavator's drive train against the stub engine, reading its private parts through
 * reflection. xUnit makes a new class instance for each test, so each test starts from a fresh
 * scene on which Awake and Start have already been sent. Each test then calls the drive train
 * directly or steps frames with Frames. The stub clutches, gears, brakes and engine record what
 * the drive train told them, and the assertions read those records.
 */
using System.Linq;
using System.Reflection;
using agx;
using agxDriveTrain;
using agxPowerLine;
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.AGX;
using Xunit;

/// <summary>
/// Each test loads the example's scene and sends the engine's messages. The host's statics (the
/// simulation, Time.deltaTime) are shared, so the tests stay in this one class and run in turn.
/// </summary>
public class ExcavatorDriveTrainWheelsTests
{
    /// <summary>
    /// The initializer runs before the constructor body. Build resets Time.deltaTime to 0.02 and
    /// makes a new simulation the Instance, so neither the 0.2 s frame one test sets nor objects
    /// another test added carry over.
    /// </summary>
    private readonly GameObject _excavator = ExcavatorScene.Build();
    private readonly ExcavatorDriveTrainWheels _driveTrain;

    public ExcavatorDriveTrainWheelsTests()
    {
        _driveTrain = _excavator.GetComponent<ExcavatorDriveTrainWheels>();
        _excavator.SendMessage("Awake");
        _excavator.SendMessage("Start");
    }

    private T Field<T>(string name)
    {
        // With NonPublic, protected fields inherited from DriveTrainController, such as
        // _combustionEngine and _powerLine, are found too. A wrong name gives a null FieldInfo and
        // a NullReferenceException.
        return (T)typeof(ExcavatorDriveTrainWheels).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_driveTrain);
    }

    private Motor1D[] Brakes(string side)
    {
        // Each brake is the Motor1D of one brake hinge, and an enabled motor counts as a brake
        // that is on.
        return Field<Hinge[]>(side).Select(hinge => hinge.getMotor1D()).ToArray();
    }

    private Motor1D[] AllBrakes()
    {
        return Brakes("_leftBrakeHinges").Concat(Brakes("_rightBrakeHinges")).ToArray();
    }

    private void Frames(float left, float right, int count = 1)
    {
        for (int frame = 0; frame < count; frame++)
        {
            _driveTrain.SetTracksDirectionAndClutch(left, right);
            _excavator.SendMessage("Update");
        }
    }

    [Fact]
    public void StartUpBuildsThePowerLineWithEveryBrakeOnAndTheEngineOff()
    {
        var added = AGXUnity.Simulation.Instance.Native.Added;
        Assert.Single(added.OfType<PowerLine>());
        var brakes = added.OfType<Hinge>().Select(hinge => hinge.getMotor1D()).ToArray();
        // Nine wheel hinges per side from ExcavatorScene.Wheels give 18.
        Assert.Equal(18, brakes.Length);
        Assert.All(brakes, motor =>
        {
            Assert.True(motor.getEnable());
            Assert.Equal(0, motor.getSpeed());
            Assert.Equal(-1.05e6, motor.getForceRange().Lower);
            Assert.Equal(1.05e6, motor.getForceRange().Upper);
        });

        var engine = Field<CombustionEngine>("_combustionEngine");
        Assert.False(engine.getEnable());
        Assert.Equal(0, engine.getThrottle());
        // The scene has one RigidBody of 22000 kg, so the summed mass equals it.
        Assert.Equal(_excavator.GetComponent<AGXUnity.RigidBody>().Mass, _driveTrain.mass);
    }

    [Fact]
    public void StartEngineStartsStopsAndRestartsTheEngine()
    {
        var engine = Field<CombustionEngine>("_combustionEngine");
        var powerLine = Field<PowerLine>("_powerLine");

        _driveTrain.StartEngine(true);
        Assert.True(engine.getEnable());

        _driveTrain.StartEngine(false);
        Assert.False(engine.getEnable());
        Assert.False(powerLine.contains(engine));
        // A frame with full sticks after the stop shows that the sticks are ignored while the
        // engine is off.
        Frames(1, 1);
        Assert.Equal(0, _driveTrain.LeftTrackInput);
        Assert.Equal(0, _driveTrain.RightTrackInput);

        _driveTrain.StartEngine(true);
        Assert.True(engine.getEnable());
        Assert.True(powerLine.contains(engine));
        // The restart wires fresh shafts in place of the old ones, so no part keeps a stale one.
        Assert.Single(engine.Connections);
        // connect adds to the lists of both units, so any link left over from the first wiring
        // would raise these counts after the restart.
        Assert.Equal(2, Field<TorqueConverter>("_torqueConverter").Connections.Count);
        Assert.Equal(3, Field<Differential>("_differential").Connections.Count);
    }

    [Fact]
    public void TrackSticksDriveBothTracksUnlessTheHydraulicsAreLocked()
    {
        _driveTrain.StartEngine(true);
        Frames(1, 1);
        float first = _driveTrain.LeftTrackInput;
        Frames(1, 1, 4);
        // The input ramps up over frames. After the first frame it is above zero, and it is at
        // least 0.01 below its value four frames later.
        Assert.InRange(first, 0.01f, _driveTrain.LeftTrackInput - 0.01f);
        Assert.Equal(_driveTrain.LeftTrackInput, _driveTrain.RightTrackInput);
        Assert.True(Field<DryClutch>("_leftClutch").getEngage());
        Assert.True(Field<DryClutch>("_rightClutch").getEngage());
        Assert.All(AllBrakes(), motor => Assert.False(motor.getEnable()));
        // The scene's gearbox ratio 2 of 1..5 gives three quarters of the throttle range.
        float throttle = _driveTrain.minThrottleReference + 0.75f * (_driveTrain.maxThrottleReference - _driveTrain.minThrottleReference);
        // With the scene's references 0.3 and 1.0, this is 0.3 + 0.75 × 0.7 = 0.825.
        Assert.Equal(throttle, Field<CombustionEngine>("_combustionEngine").getThrottle(), 5);

        // The lock is set between frames, and the next frame acts on it while the sticks are still
        // held.
        _excavator.GetComponent<ExcavatorController>().hydraulicLocked = true;
        Frames(1, 1);
        Assert.Equal(0, _driveTrain.LeftTrackInput);
        Assert.Equal(0, _driveTrain.RightTrackInput);
        Assert.False(Field<DryClutch>("_leftClutch").getEngage());
        Assert.False(Field<DryClutch>("_rightClutch").getEngage());
        Assert.All(AllBrakes(), motor => Assert.True(motor.getEnable()));
    }

    [Fact]
    public void SetGearDirectionSetsEveryWheelGearOfBothTracks()
    {
        _driveTrain.SetGearDirection(-0.5f);

        Assert.All(Field<Gear[]>("_leftGears").Concat(Field<Gear[]>("_rightGears")), gear => Assert.Equal(-0.5, gear.getGearRatio()));
        Assert.Equal(-0.5f, _driveTrain.LeftTrackInput);
        Assert.Equal(-0.5f, _driveTrain.RightTrackInput);
    }

    [Fact]
    public void SetBrakeBrakesOneSideOrReleasesAll()
    {
        // The two-argument form brakes each side separately; SetBrake(0), the base class's
        // one-argument form, releases both.
        _driveTrain.SetBrake(1, 0);
        Assert.All(Brakes("_leftBrakeHinges"), motor => Assert.True(motor.getEnable()));
        Assert.All(Brakes("_rightBrakeHinges"), motor => Assert.False(motor.getEnable()));

        _driveTrain.SetBrake(0);
        Assert.All(AllBrakes(), motor => Assert.False(motor.getEnable()));
    }

    [Fact]
    public void EachClutchEngagesItsOwnSide()
    {
        var left = Field<DryClutch>("_leftClutch");
        var right = Field<DryClutch>("_rightClutch");

        _driveTrain.SetLeftClutch(true);
        Assert.True(left.getEngage());
        Assert.False(right.getEngage());

        _driveTrain.SetLeftClutch(false);
        _driveTrain.SetRightClutch(true);
        Assert.False(left.getEngage());
        Assert.True(right.getEngage());
    }

    [Fact]
    public void SpeedIsTheBodyVelocityInKilometresPerHour()
    {
        // Sideways and forwards together: 2.5 m/s.
        _excavator.GetComponent<AGXUnity.RigidBody>().LinearVelocity = new Vector3(1.5f, 0f, 2f);

        // Times 3.6 to km/h: 2.5 × 3.6 = 9, so the sideways part counts as well.
        Assert.Equal(9.0f, _driveTrain.GetCurrentSpeed());
    }

    [Fact]
    public void RpmNeedleFollowsTheGearWheelTurtleModeAndTheEngine()
    {
        var gearBox = _excavator.GetComponent<ExcavatorGearBox>();
        gearBox.gearWheelValue = 1;
        _driveTrain.StartEngine(true);

        _excavator.SendMessage("Update");
        // A single Update moves the needle only a small step up from 0.
        Assert.InRange(_driveTrain.customRPM, 1f, 100f);
        Frames(0, 0, 300);
        // 300 frames of 0.02 s are 6 s, enough for the needle to settle just under the 2000
        // maximum.
        Assert.InRange(_driveTrain.customRPM, 1990f, 2000f);

        gearBox.turtleMode = true;
        Frames(0, 0, 300);
        // In turtle mode the needle settles at the middle of 800..2000: 800 + 1200 / 2 = 1400.
        Assert.InRange(_driveTrain.customRPM, 1400f, 1410f);

        _driveTrain.StartEngine(false);
        Frames(0, 0, 300);
        Assert.InRange(_driveTrain.customRPM, 0f, 10f);
    }

    [Fact]
    public void TrackAnimationFollowsGearValueAndSpeed()
    {
        _driveTrain.StartEngine(true);
        // 0.5 m/s is 1.8 km/h, so the normalized speed is 1.8 / 5.5, about 0.33.
        _excavator.GetComponent<AGXUnity.RigidBody>().LinearVelocity = new Vector3(0f, 0f, 0.5f);

        Frames(1, 1, 2);

        // 1.5 is the scene's animationMod.
        Assert.Equal(_driveTrain.LeftTrackInput * _driveTrain.GetNormalizedSpeed() * 1.5f, _driveTrain.leftTrackAnim.GetFloat("Speed"), 5);
        Assert.Equal(_driveTrain.RightTrackInput * _driveTrain.GetNormalizedSpeed() * 1.5f, _driveTrain.rightTrackAnim.GetFloat("Speed"), 5);
        Assert.True(_driveTrain.leftTrackAnim.GetFloat("Speed") > 0);
        foreach (var wheel in new[] { "_leftVisualChainFrontWheel", "_leftVisualChainBackWheel", "_rightVisualChainFrontWheel", "_rightVisualChainBackWheel" })
        {
            // Every visual chain wheel has turned forward from its zero start.
            Assert.True(Field<Transform>(wheel).eulerAngles.x > 0);
        }
    }

    [Fact]
    public void UpdateDirectionTurnsCounterRotatesPivotsAndKeepsADeadzone()
    {
        _driveTrain.StartEngine(true);
        // A frame this long lets each track reach its target at once (counterRotationLerpSpeed 5).
        Time.deltaTime = 0.2f;
        var steering = _excavator.GetComponent<ExcavatorWheelsSteering>();

        // Gentle turn: steer 0.2 of the 0.5 threshold.
        Frames(1, 0.6f);
        // With the left stick ahead of the right, the turn is to the right, so steerDirection is
        // +1.
        Assert.Equal(0.92f, _driveTrain.LeftTrackInput, 4);
        Assert.Equal(1.6f, _driveTrain.RightTrackInput, 4);
        Assert.Equal(1, steering.steerDirection);

        // Opposite sticks counter-rotate: the inputs come out equal and opposite, and
        // steerDirection drops back to 0.
        Frames(1, -1);
        Assert.Equal(3.9f, _driveTrain.LeftTrackInput, 4);
        Assert.Equal(-3.9f, _driveTrain.RightTrackInput, 4);
        Assert.Equal(0, steering.steerDirection);

        // With the right stick at zero the tracks still run in opposite directions, as in a pivot.
        Frames(1, 0);
        Assert.Equal(0.9f, _driveTrain.LeftTrackInput, 4);
        Assert.Equal(-3f, _driveTrain.RightTrackInput, 4);

        // A stick of 0.005 falls inside the dead zone, so both inputs go to zero and every brake
        // goes back on.
        Frames(0.005f, 0);
        Assert.Equal(0, _driveTrain.LeftTrackInput);
        Assert.Equal(0, _driveTrain.RightTrackInput);
        Assert.All(AllBrakes(), motor => Assert.True(motor.getEnable()));
    }
}
