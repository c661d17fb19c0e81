/*
 * Runs the excavator's drive train from the command line. It parses two track stick values and an
 * optional frame count, and builds the scene with Build. It then sends Awake, starts the engine
 * and, for each frame, sets the sticks before sending Update. Last, it prints the track inputs,
 * animator speeds, steering direction and RPM needle. The tests reuse Build, so any reference or
 * value set there is also what every test starts from.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.AGX;
using VehicleDynamics.ComponentBasedModel;

/// <summary>
/// Does the engine's part: loads the excavator's scene, sends the engine's messages and drives the
/// track sticks from the command line.
/// </summary>
public static class ExcavatorScene
{
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: dotnet run --project example -- LEFT RIGHT [FRAMES]   (track sticks -1..1, FRAMES defaults to 50)");
            return 1;
        }
        // The invariant culture makes "0.5" parse the same on any machine; text that is not a
        // number makes float.Parse throw before any scene is built.
        float left = float.Parse(args[0], CultureInfo.InvariantCulture);
        float right = float.Parse(args[1], CultureInfo.InvariantCulture);
        // With zero or a negative count the loop never runs, so the printout shows the state right
        // after StartEngine.
        int frames = args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 50;

        GameObject excavator = Build();
        var driveTrain = excavator.GetComponent<ExcavatorDriveTrainWheels>();
        // Awake has to come first: Vehicle's Awake hands itself to the drive train through
        // InjectDependencies, and Start then runs the drive train's Initialize.
        excavator.SendMessage("Awake");
        excavator.SendMessage("Start");
        driveTrain.StartEngine(true);
        for (int frame = 0; frame < frames; frame++)
        {
            // The sticks are set again before every Update, as the tests' Frames helper does.
            driveTrain.SetTracksDirectionAndClutch(left, right);
            excavator.SendMessage("Update");
        }

        // The stub animator gives 0 for a parameter never set, so a 0 here can also mean the drive
        // train never wrote Speed.
        Console.WriteLine(FormattableString.Invariant($"left track gear {driveTrain.LeftTrackInput}, animator speed {driveTrain.leftTrackAnim.GetFloat("Speed")}"));
        Console.WriteLine(FormattableString.Invariant($"right track gear {driveTrain.RightTrackInput}, animator speed {driveTrain.rightTrackAnim.GetFloat("Speed")}"));
        Console.WriteLine(FormattableString.Invariant($"steer direction {excavator.GetComponent<ExcavatorWheelsSteering>().steerDirection}"));
        Console.WriteLine(FormattableString.Invariant($"rpm {driveTrain.customRPM}"));
        return 0;
    }

    /// <summary>
    /// The excavator's scene as the engine loads it: the AGX simulation, the excavator's GameObject
    /// with its components, and their inspector references and values. Sends no message.
    /// </summary>
    public static GameObject Build()
    {
        // Time.deltaTime is a static for the whole process: at 0.02 s a frame, the default 50
        // frames are one simulated second.
        Time.deltaTime = 0.02f;
        // This simulation must exist before Start, since the drive train reaches it through
        // AGXUnity.Simulation.Instance, which in the stub is the one constructed last.
        new GameObject().AddComponent<AGXUnity.Simulation>();

        var excavator = new GameObject();
        excavator.AddComponent<Vehicle>();
        excavator.AddComponent<ExcavatorController>();
        excavator.AddComponent<ExcavatorGearBox>().gearRatio = 2.0f;
        excavator.AddComponent<ExcavatorWheelsSteering>();
        var body = excavator.AddComponent<AGXUnity.RigidBody>();
        // This is the excavator's only RigidBody, so the mass that CalculateMass sums is 22000 kg.
        body.Mass = 22000.0f;

        var driveTrain = excavator.AddComponent<ExcavatorDriveTrainWheels>();
        driveTrain.minThrottleReference = 0.3f;
        driveTrain.maxThrottleReference = 1.0f;
        driveTrain.leftTrackAnim = new GameObject().AddComponent<Animator>();
        driveTrain.rightTrackAnim = new GameObject().AddComponent<Animator>();
        // Each call builds a new array of new hinges, so the two sides share no constraint.
        Deserialize(driveTrain, "leftWheels", Wheels());
        Deserialize(driveTrain, "rightWheels", Wheels());
        Deserialize(driveTrain, "_bodyRigidbody", body);
        foreach (var wheel in new[] { "_leftVisualChainFrontWheel", "_leftVisualChainBackWheel", "_rightVisualChainFrontWheel", "_rightVisualChainBackWheel" })
        {
            // Each visual chain wheel gets its own Transform, whose eulerAngles start at zero and
            // only add up what Rotate is given.
            Deserialize(driveTrain, wheel, new GameObject().AddComponent<Transform>());
        }
        return excavator;
    }

    /// <summary>The nine wheel hinges of one track side.</summary>
    private static AGXUnity.Constraint[] Wheels()
    {
        // Nine per side make eighteen for the excavator.
        var wheels = new AGXUnity.Constraint[9];
        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i] = new GameObject().AddComponent<AGXUnity.Constraint>();
        }
        return wheels;
    }

    /// <summary>Sets a private [SerializeField] field, as the engine does when it loads the scene.</summary>
    private static void Deserialize(object component, string field, object value)
    {
        // A name with no non-public instance field on the component's type gives a null FieldInfo,
        // and SetValue then throws NullReferenceException.
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }
}
