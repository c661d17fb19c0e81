using System;
using SimulationSystem;
using UnityEngine;
using UnityEngine.Events;

using agxPowerLine;
using agx;

using agxDriveTrain;

using VehicleDynamics;
using agxSDK;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

public class ExcavatorDriveTrainWheels : DriveTrainController, ITracksAGX
{
    VehicleDynamics.ExcavatorGearBox excavatorGearBox;

    /// <summary>
    /// Constraint components for: right side sprocket, and left side sprocket.
    /// </summary>
    [SerializeField]
    private AGXUnity.Constraint _leftSprocket;
    [SerializeField]
    private AGXUnity.Constraint _rightSprocket;


    /// <summary>
    /// AGX native hinges for sprockets of left and right side of tracks. 
    /// </summary>
    Hinge _leftHinge;
    Hinge _rightHinge;

    TorqueConverter _torqueConverter;
    DryClutch _rightClutch;
    Gear _rightGear;
    DryClutch _leftClutch;
    Gear _leftGear;

    Differential _differential;

    /// <summary>
    /// This is the one is the one that is used to turn the dotted lines for gear ratio in the PS To have only the forward and backward
    /// </summary>
    [SerializeField]
    private float gearRatioValue = 100.0f;

    /// <summary>
    /// Turn the track itself ON the app based on our tests we shouldn't use this proper to it's true the expected functionality, on the app we use a separate thing
    /// that doesn't affect the direct  track collider to not slow it downs. If we come up with performance issues we could rethink this one here.
    /// </summary>
    [SerializeField]
    bool _enableEngine = false;

    Hinge _leftBrakeHinge;
    Hinge _rightBrakeHinge;
    

    [SerializeField]
    private bool brake = false;
    
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float brakeValue = 0.0f;
    
    [SerializeField]
    private bool _rightClutchBool = false;
    [SerializeField]
    private bool _leftClutchBool = false;
    
    
    [Range(-1.0f, 1.0f)]
    [SerializeField]
    private float _rightGearRange;
    [Range(-1.0f, 1.0f)]
    [SerializeField]
    private float _leftGearRange;

    [SerializeField]
    private AGXUnity.RigidBody _bodyRigidbody;
    [SerializeField]
    private float _middleRpms;

    [Range(0.0f, 1.0f)]
    public float minThrottleReference;
    [Range(0.0f, 1.0f)]
    public float maxThrottleReference;

    public float LeftTrackInput => _leftGearRange;
    public float RightTrackInput => _rightGearRange;
    [SerializeField]
    private float animationMod = 1.5f;
    [SerializeField]
    private float animationTurningModLow = 0.05f;
    [SerializeField]
    private float animationTurningModMax = 0.2f;
    [SerializeField]
    private float rotationMultiplier = 50.0f;

       
    /// <summary>
    /// Porcentaje máximo de giro (0 - 1) antes de considerar giro fuerte.
    /// </summary>
    [SerializeField]
    private float maxTurnThreshold = 0.5f;

    /// <summary>
    /// Rango de cambio para giro normal (ej: gradual pero no forzado).
    /// </summary>
    [SerializeField]
    private float steeringStrongGearRange = 0.8f;

    /// <summary>
    /// Rango de cambio para giro máximo (ej: muy agresivo).
    /// </summary>
    [SerializeField]
    private float steeringWeakGearRange = 2.5f;

    /// <summary>
    /// Rango de cambio para rotación fija sobre su eje.
    /// </summary>
    [SerializeField]
    private float counterRotationTurnGearRange = 3.9f;
    
    /// <summary>
    /// Rango de cambio para giro muy cerrado (ej: sin input angular).
    /// </summary>
    [SerializeField]
    private float strongSingleTrackGearRange = 0.9f;
    
    [SerializeField]
    private float weakSingleTrackGearRange = 3f;

    /// <summary>
    /// Velocidad con la que se lerpan los valores de los ranges de giro (aumenta la velocidad del giro).
    /// </summary>
    [SerializeField]
    private float counterRotationLerpSpeed = 5f;
    
    [SerializeField]
    private float trackResponseSpeed = 6f;

    private VehicleDynamics.AGX.ExcavatorController _excavatorController;

    [SerializeField]
    private Transform _leftVisualChainFrontWheel;
    [SerializeField]
    private Transform _leftVisualChainBackWheel;
    [SerializeField]
    private Transform _rightVisualChainFrontWheel;
    [SerializeField]
    private Transform _rightVisualChainBackWheel;
    
    public override void InjectDependencies(VehicleDynamics.ComponentBasedModel.IContainer container)
    {
        base.InjectDependencies(container);
        _excavatorController = container.GetVehicleComponent<VehicleDynamics.AGX.ExcavatorController>();
    }

   /// <summary>
   /// Initilisation of the DriveTrainController component and private variables.
   /// </summary>
   /// <returns></returns>
    protected override bool Initialize ()
    {
        base.Initialize();

        InitArray();

        // Splits the RPM range at its midpoint. With min 800 and max 2000 the middle is 1400.
        // Turtle mode uses the lower half and normal mode the upper half.
        _middleRpms = _minRPM + (_maxRPM - _minRPM) * 0.5f;

        excavatorGearBox = GetComponent<ExcavatorGearBox>();
        steeringComponent = GetComponent<ExcavatorWheelsSteering>();
        if (excavatorGearBox)
        {
            excavatorGearBox.Initialize();
        }
        else
        {
            print("ExcavatorDriveTrain: Gearbox not found.");
        }

        _powerLine = new PowerLine();
        GetSimulation().add(_powerLine);

        // AGX engine constructor, and parameters setup in PS.
        _combustionEngine = new CombustionEngine(_engineParameters);

        // The engine starts at zero throttle. Throttle is raised only by SetTracksThrottle while a
        // track has input.
        _combustionEngine.setThrottle(0.0f);
        _powerLine.add(_combustionEngine);

        // Extra Components Constructors.
        _torqueConverter = new TorqueConverter();
        _differential = new Differential();
        // All differentials are locked, so both outputs of each one turn together and steering
        // comes only from the clutches and gear ratios.
        _differential.setLock(true);


        _leftDifferential = new Differential();
        _leftDifferential.setLock(true);

        _rightDifferential = new Differential();
        _rightDifferential.setLock(true);

        // Differential clutch Definition
        _leftClutch = new DryClutch();
        // The clutches are in manual mode, so they engage only through setEngage. The large torque
        // capacity keeps them from slipping once engaged.
        _leftClutch.setTorqueCapacity(1e6);
        _leftClutch.setTimeConstant(2);
        _leftClutch.setAutoLock(true);
        _leftClutch.setManualMode(true);
        _leftClutch.setLock(true);

        // Differential clutch Definition
        _rightClutch = new DryClutch();
        _rightClutch.setTorqueCapacity(1e6);
        _rightClutch.setTimeConstant(2);
        _rightClutch.setAutoLock(true);
        _rightClutch.setManualMode(true);
        _rightClutch.setLock(true);


        // Each wheel constraint must be initialised and backed by a native hinge. Exactly nine
        // wheels per side are expected, matching InitArray.
        RotationalActuator wheelActLeft0 = new RotationalActuator(leftWheels[0].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActLeft1 = new RotationalActuator(leftWheels[1].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActLeft2 = new RotationalActuator(leftWheels[2].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActLeft3 = new RotationalActuator(leftWheels[3].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActLeft4 = new RotationalActuator(leftWheels[4].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActLeft5 = new RotationalActuator(leftWheels[5].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActLeft6 = new RotationalActuator(leftWheels[6].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActLeft7 = new RotationalActuator(leftWheels[7].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActLeft8 = new RotationalActuator(leftWheels[8].GetInitialized<AGXUnity.Constraint>().Native.asHinge());


        RotationalActuator wheelActRight0 = new RotationalActuator(rightWheels[0].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActRight1 = new RotationalActuator(rightWheels[1].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActRight2 = new RotationalActuator(rightWheels[2].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActRight3 = new RotationalActuator(rightWheels[3].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActRight4 = new RotationalActuator(rightWheels[4].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActRight5 = new RotationalActuator(rightWheels[5].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActRight6 = new RotationalActuator(rightWheels[6].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActRight7 = new RotationalActuator(rightWheels[7].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator wheelActRight8 = new RotationalActuator(rightWheels[8].GetInitialized<AGXUnity.Constraint>().Native.asHinge());


        // Connections
        ConnectShafts();

        // Left Side Track
        (_leftGears[0], _leftBrakeHinges[0]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft0);
        (_leftGears[1], _leftBrakeHinges[1]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft1);
        (_leftGears[2], _leftBrakeHinges[2]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft2);
        (_leftGears[3], _leftBrakeHinges[3]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft3);
        (_leftGears[4], _leftBrakeHinges[4]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft4);
        (_leftGears[5], _leftBrakeHinges[5]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft5);
        (_leftGears[6], _leftBrakeHinges[6]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft6);
        (_leftGears[7], _leftBrakeHinges[7]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft7);
        (_leftGears[8], _leftBrakeHinges[8]) = CreateSideDriveTrainN(_leftDifferential, wheelActLeft8);


        // Right Side Track
        (_rightGears[0], _rightBrakeHinges[0]) = CreateSideDriveTrainN(_rightDifferential, wheelActRight0);
        (_rightGears[1], _rightBrakeHinges[1])= CreateSideDriveTrainN(_rightDifferential, wheelActRight1);
        (_rightGears[2], _rightBrakeHinges[2]) = CreateSideDriveTrainN(_rightDifferential, wheelActRight2);
        (_rightGears[3], _rightBrakeHinges[3]) = CreateSideDriveTrainN(_rightDifferential, wheelActRight3);
        (_rightGears[4], _rightBrakeHinges[4]) = CreateSideDriveTrainN(_rightDifferential, wheelActRight4);
        (_rightGears[5], _rightBrakeHinges[5]) = CreateSideDriveTrainN(_rightDifferential, wheelActRight5);
        (_rightGears[6], _rightBrakeHinges[6]) = CreateSideDriveTrainN(_rightDifferential, wheelActRight6);
        (_rightGears[7], _rightBrakeHinges[7]) = CreateSideDriveTrainN(_rightDifferential, wheelActRight7);
        (_rightGears[8], _rightBrakeHinges[8]) = CreateSideDriveTrainN(_rightDifferential, wheelActRight8);

       
        // Calculate Tracks&Wheels Mass
        CalculateMass();
        // Init Track brakes as on
        SetBrake(1);

        // This marks the engine as already in the power line, so StartEngine(true) does not add it
        // twice.
        _engineConnected = true;
        initialized = true;
        return true;
    }

    void DisconnectShafts()
    {
        // The engine and every shaft are detached before the shaft references are dropped.
        // ConnectShafts builds fresh shafts the next time the engine starts. Once they are
        // dropped, there is nothing left to detach.
        if (engineTorqueConverterShaft == null)
        {
            return;
        }
        _combustionEngine.disconnect(engineTorqueConverterShaft);
        engineTorqueConverterShaft.disconnectAll();
        torqueConverterGearShaft.disconnectAll();
        centralGearDifferentialShaft.disconnectAll();
        differentialRightClutch.disconnectAll();
        differentialLeftClutch.disconnectAll();
        leftClutchLeftDifferential.disconnectAll();
        rightClutchRightDifferential.disconnectAll();
     
        engineTorqueConverterShaft = null;
     
        torqueConverterGearShaft = null;
        centralGearDifferentialShaft = null;
     
        differentialRightClutch = null;
        differentialLeftClutch = null;
     
        leftClutchLeftDifferential = null;
        rightClutchRightDifferential = null;
    }

    private Shaft engineTorqueConverterShaft;
    private Shaft torqueConverterGearShaft;
    private Shaft centralGearDifferentialShaft;
    private Shaft differentialRightClutch;
    private Shaft differentialLeftClutch;
    private Shaft leftClutchLeftDifferential;
    private Shaft rightClutchRightDifferential;
    /// <summary>
    /// Power path: engine → torque converter → gearbox → central differential → a clutch per side →
    /// side differential → nine wheel gears per side.
    /// </summary>
    void ConnectShafts()
    {
        engineTorqueConverterShaft = new Shaft();
        torqueConverterGearShaft = new Shaft();
        centralGearDifferentialShaft = new Shaft();
        
        differentialRightClutch = new Shaft();
        differentialLeftClutch = new Shaft();
        
        leftClutchLeftDifferential = new Shaft();
        rightClutchRightDifferential = new Shaft();

        _combustionEngine.connect(engineTorqueConverterShaft);
        engineTorqueConverterShaft.connect(_torqueConverter);

       
        _torqueConverter.connect(torqueConverterGearShaft);

        // The gearbox must be initialised first, so that AGXgear exists.
        torqueConverterGearShaft.connect(excavatorGearBox.AGXgear);
        excavatorGearBox.AGXgear.connect(centralGearDifferentialShaft);
       
        centralGearDifferentialShaft.connect(_differential);
        
        _differential.connect(differentialRightClutch);
        _differential.connect(differentialLeftClutch);
        
        differentialLeftClutch.connect(_leftClutch);
        _leftClutch.connect(leftClutchLeftDifferential);
        leftClutchLeftDifferential.connect(_leftDifferential);
       
        differentialRightClutch.connect(_rightClutch);
        _rightClutch.connect(rightClutchRightDifferential);
        rightClutchRightDifferential.connect(_rightDifferential);
      
    }


    public override void OnUpdate ()
    {
        if (IsWorking())
        {
            _normalizedSpeed = GetNormalizedSpeed();
        }        
    }
    private bool _engineConnected = false;
    public override void StartEngine(bool enable)
    {
        if (_combustionEngine == null || _powerLine == null)
        {
            return;
        }

        if (enable)
        {
            try
            {
                // Asegurarse de que el motor esté conectado al powerLine antes de habilitarlo
                if (!_engineConnected)
                {
                    _powerLine.add(_combustionEngine);
                    
                    ConnectShafts();

                    _engineConnected = true;
                }

                _combustionEngine.setEnable(true);
                _combustionEngine.setThrottle(0.0);

            }
            catch (Exception e)
            {
                Debug.LogError("Error al encender el motor: " + e.Message);
            }
        }
        else if (enable == false)
        {
            try
            {
                // Desconectar el motor del powerLine y desactivarlo
                if (_engineConnected)
                {
                    // The engine leaves the power line before it is disabled and its shafts are
                    // dropped.
                    _powerLine.remove(_combustionEngine);
                    _engineConnected = false;
                }

                _combustionEngine.setEnable(false);
                DisconnectShafts();
            }
            catch (Exception e)
            {
                Debug.LogError("Error al apagar el motor: " + e.Message);
            }
        }
    }

    //New Wheels
    [SerializeField]
    private AGXUnity.Constraint[] leftWheels;
    [SerializeField]
    private AGXUnity.Constraint[] rightWheels;

    private Gear[] _leftGears;
    private Gear[] _rightGears;

    private Hinge[] _leftBrakeHinges;
    private Hinge[] _rightBrakeHinges;

    Differential _leftDifferential, _rightDifferential;

    /// <summary>
    /// The sizes must match the nine wheels per side wired up in Initialize.
    /// </summary>
    void InitArray()
    {
        _leftGears = new Gear[9];
        _rightGears = new Gear[9];

        _leftBrakeHinges = new Hinge[9];
        _rightBrakeHinges = new Hinge[9];
    }
    public Animator leftTrackAnim;
    public Animator rightTrackAnim;
    
    // Velocidad normalizada del vehículo (0 a 1). Se calcula en base a la velocidad máxima del vehículo.
    private float _normalizedSpeed;
    private ExcavatorWheelsSteering steeringComponent;
    
    /// <summary>
    /// The animator speed and the visual wheel spin share the same value, so the chain and the
    /// sprockets stay in step.
    /// </summary>
    private void SetLeftTrackAnimValue(float gearRange, float mod)
    {

        float animationValue = gearRange * mod;

        leftTrackAnim.SetFloat("Speed", animationValue);

        RotateVisualWheel(_leftVisualChainFrontWheel, animationValue);
        RotateVisualWheel(_leftVisualChainBackWheel, animationValue);
    }

    private void SetRightTrackAnimValue(float gearRange, float mod)
    {
        float animationValue = gearRange * mod;

        rightTrackAnim.SetFloat("Speed", animationValue);

        RotateVisualWheel(_rightVisualChainFrontWheel, animationValue);
        RotateVisualWheel(_rightVisualChainBackWheel, animationValue);
    }
    
    private void RotateVisualWheel(Transform wheel, float speed)
    {
        // This rotation depends on frame time, so the visual wheel speed matches across frame
        // rates.
        wheel.Rotate(Vector3.right * speed * rotationMultiplier * Time.deltaTime);
    }
    
    /// <param name="value">brake strength, 0 is brake off</param>
    public override void SetBrake(float value)
    {
        brakeValue = value;

        // Brake torque scales linearly with value. For example, 0.5 gives a force range of
        // ±525000. A value of 0 disables the motors, so the wheels spin freely.
        var maxBrakeStrength = (value * 1.05e6f);


        foreach (var leftHinge in _leftBrakeHinges)
        {
            leftHinge.getMotor1D().setEnable(value > 0);
            // Speed 0 with a bounded force makes each hinge motor act as a brake that resists
            // rotation up to maxBrakeStrength.
            leftHinge.getMotor1D().setSpeed(0);
            leftHinge.getMotor1D().setForceRange(new RangeReal(-maxBrakeStrength, maxBrakeStrength));
        }

        foreach (var rightHinge in _rightBrakeHinges)
        {
            rightHinge.getMotor1D().setEnable(value > 0);
            rightHinge.getMotor1D().setSpeed(0);
            rightHinge.getMotor1D().setForceRange(new RangeReal(-maxBrakeStrength, maxBrakeStrength));
        }


    }


    /// <summary>
    /// Per-side variant. Unlike the single-value overload, it does not record brakeValue.
    /// </summary>
    public void SetBrake(float left, float right)
    {
        var maxBrakeStrengthLeft = (left * 1.05e6f);
        var maxBrakeStrengthRight = (right * 1.05e6f);

        foreach (var leftHinge in _leftBrakeHinges)
        {
            leftHinge.getMotor1D().setEnable(left > 0);
            leftHinge.getMotor1D().setSpeed(0);
            leftHinge.getMotor1D().setForceRange(new RangeReal(-maxBrakeStrengthLeft, maxBrakeStrengthLeft));
        }

        foreach (var rightHinge in _rightBrakeHinges)
        {
            rightHinge.getMotor1D().setEnable(right > 0);
            rightHinge.getMotor1D().setSpeed(0);
            rightHinge.getMotor1D().setForceRange(new RangeReal(-maxBrakeStrengthRight, maxBrakeStrengthRight));
        }
    }

    /// <summary>
    /// Calculate the custom rpms value based on the current gear wheel progress and aplies it to the Drive Train behaviour.
    /// </summary>
    protected override void CalculateCustomRPM()
    {
        if (excavatorGearBox.IsTurtleModeActive())
        {
          
            // Maps the gear wheel position 0..1 onto the lower half of the RPM range. With the
            // engine off the target is 0.
            desiredRPM = IsEngineStarted()   ? MathUtils.Scale(excavatorGearBox.gearWheelValue, 0, 1, _minRPM, _middleRpms) : 0;
        }
        else
        {
            desiredRPM = IsEngineStarted() ? MathUtils.Scale(excavatorGearBox.gearWheelValue, 0, 1, _middleRpms, _maxRPM) : 0;
        }
        

        // This is an exponential approach to desiredRPM. A larger rpmAnimModifier makes the needle
        // move more slowly.
        customRPM = Mathf.Lerp(customRPM, desiredRPM, Time.deltaTime / rpmAnimModifier);
    }

    public override float GetCurrentSpeed()
    {
        // Converts m/s to km/h and rounds to one decimal. Example: 2.5 m/s gives 9.0.
        return Mathf.Round(GetSpeedMeterPerSecond() * 3.6f * 10.0f) / 10.0f;
    }


    /// <summary>
    /// Velocity Rigidbody magnitude
    /// </summary>
    /// <returns></returns>
    public float GetSpeedMeterPerSecond()
    {
        // This is the full velocity magnitude, so sideways sliding and falling also count as
        // speed.
        return _bodyRigidbody.LinearVelocity.magnitude;
    }


    private bool initialized = false;

    public void SetTracksDirectionAndClutch(float leftValue, float rightValue)
    {
    
        // Track commands apply only with the engine started and the hydraulics unlocked. Otherwise
        // both targets are forced to zero, which also engages the brakes through
        // SetGearDirectionTracks.
        if (IsEngineStarted() && !_excavatorController.IsHydraulicLocked())
        {
            // 2. Actualizar dirección y aplicar a los tracks
            UpdateDirection(leftValue, rightValue);
            
            // 3. Gestionar los clutches para liberar potencia en los tracks necesarios
            SetClutch(leftValue, rightValue);
        }
        else
        {
            SetGearDirectionTracks(0f, 0f);
            SetClutch(0, 0); // Desactiva ambos clutches
        }
    }
    
    
    private void SetClutch(float leftValue, float rightValue)
    {
        // The 0.01 band matches the deadzone in UpdateDirection, so tiny stick noise never engages
        // a clutch.
        _leftClutchBool = leftValue > 0.01f  || leftValue < -0.01f;
        _rightClutchBool = rightValue > 0.01f  || rightValue < -0.01f;
        
        _leftClutch.setEngage(_leftClutchBool);
        _rightClutch.setEngage(_rightClutchBool);
    }

    (Gear, DryClutch, Hinge) CreateSideDriveTrain(Differential differential, RotationalActuator actuator)
    {
        // General chain, from differential to RotationalActuator (Wheel).

        // Create shafts between.
        Shaft s1 = new Shaft();
        Shaft s2 = new Shaft();
        Shaft s3 = new Shaft();

        // Create new gear for current side.
        Gear gear = new Gear();
        gear.setGearRatio(1.0);

        // Create clutch and parametrize.
        DryClutch clutch = new DryClutch();
        clutch.setTorqueCapacity(1e6);
        clutch.setTimeConstant(2);
        clutch.setAutoLock(true);
        clutch.setManualMode(true);
        clutch.setLock(true);

        // Create chain: differential --> shaft --> clutch --> shaft --> gear --> shaft --> actuator
        differential.connect(s1);
        s1.connect(clutch);
        clutch.connect(s3);
        s3.connect(gear);
        gear.connect(s2);
        s2.connect(actuator);

        // Create brake hinge
        Frame frame = new Frame();
        // The brake acts on the body that backs the wheel-side shaft, so braking holds the wheel
        // directly.
        RigidBody body = s2.getRotationalDimension().getOrReserveBody();
        frame.setLocalRotate(new Quat(Vec3.Z_AXIS(), s2.getRotationalDimension().getWorldDirection()));

        // Create hinge
        Hinge hinge = new Hinge(body, frame);
        GetSimulation().add(hinge);

        return (gear, clutch, hinge);
    }

    (Gear, Hinge) CreateSideDriveTrainN(Differential differential, RotationalActuator actuator)
    {
        // General chain, from differential to RotationalActuator (Wheel).

        // Create shafts between.
        Shaft s1 = new Shaft();
        Shaft s2 = new Shaft();
        

        // Create new gear for current side.
        Gear gear = new Gear();
        gear.setGearRatio(1.0);


        // Create chain: differential --> shaft --> gear --> shaft --> actuator
        differential.connect(s1);
        s1.connect(gear);
        gear.connect(s2);
        s2.connect(actuator);

        // Create brake hinge
        Frame frame = new Frame();
        RigidBody body = s2.getRotationalDimension().getOrReserveBody();
        frame.setLocalRotate(new Quat(Vec3.Z_AXIS(), s2.getRotationalDimension().getWorldDirection()));

        // Create hinge
        Hinge hinge = new Hinge(body, frame);
        GetSimulation().add(hinge);

        return (gear,hinge);
    }
    public void SetLeftClutch(bool enabler)
    {
        _leftClutchBool = enabler;
        _leftClutch.setEngage(enabler);
    }

    public void SetRightClutch(bool enabler)
    {
        _rightClutchBool = enabler;
        _rightClutch.setEngage(enabler);
    }

    public void SetGearDirection(float gearRange)
    {
        _rightGearRange = gearRange;
        _leftGearRange = gearRange;
        
        SetGearValueLeft(gearRange);
        SetGearValueRight(gearRange);
    }

    public float NormalizedForwardsInput { get; set; } // -1 a 1
    public float NormalizedSidewaysInput { get; set; } // -1 a 1
    public bool isTurning = false;
    private bool isSteering = false;
    
    private float leftInput;
    private float rightInput;
    private bool bothActive;
    
    // Valores anteriores de los tracks para hacer el lerp correctamente en transiciones 
    private float previousLeftTrack;
    private float previousRightTrack;
    
    private void UpdateDirection(float leftTrackInput, float rightTrackInput)
    {
        leftInput = leftTrackInput;
        rightInput = rightTrackInput;

        float deadzone = 0.01f;

        // Aplicar zona muerta
        if (Mathf.Abs(leftInput) < deadzone) leftInput = 0f;
        if (Mathf.Abs(rightInput) < deadzone) rightInput = 0f;

        // Dirección principal
        float verticalInput = (leftInput + rightInput) * 0.5f;

        // Giro lateral
        NormalizedSidewaysInput = (leftInput - rightInput) * 0.5f; // Este valor representa el giro
        float absSteer = Mathf.Abs(NormalizedSidewaysInput);  // Valor base de giro (valor absoluto, siempre 0 a 1)
        float steerSign = Mathf.Sign(NormalizedSidewaysInput);     // Dirección: +1 derecha, -1 izquierda

        // Determinar dirección según avance o retroceso
        float direction = Mathf.Sign(verticalInput);

        // Si la dirección es 0 (sin input), forzar que sea positiva
        if (Mathf.Approximately(direction, 0f))
        {
            direction = 1f; // default forward
        }

        // ¿Están ambos inputs activos?
        bool leftActive = leftInput != 0f;
        bool rightActive = rightInput != 0f;
        bothActive = leftActive && rightActive;

        float gearTarget_Left = 0f;
        float gearTarget_Right = 0f;

        isTurning = absSteer > deadzone;
        // Caso 1: Giro normal → interpolamos con maxTurnThreshold
        isSteering = bothActive && isTurning && absSteer <= maxTurnThreshold;

        if (isSteering)
        {
            // Normalizamos el giro (0 a 1) con respecto al threshold
            float t = Mathf.Clamp01(absSteer / maxTurnThreshold);
            float speedFactor = direction;
            
            // Ambas orugas tienen el mismo signo
            float strongSpeed = Mathf.Lerp(1f, steeringStrongGearRange, t) * speedFactor;
            float weakSpeed = Mathf.Lerp(1f, steeringWeakGearRange, t) * speedFactor;
    
            // A positive steerSign gives the strong value to the left track and the weak value to
            // the right track.
            gearTarget_Left = steerSign > 0 ? strongSpeed : weakSpeed;
            gearTarget_Right = steerSign > 0 ? weakSpeed : strongSpeed;
        }

        // Caso 2: Rotación fija (ambos inputs opuestos fuertes)
        else if (isTurning)
        {
            // En este caso solo importa la dirección del gesto 
            float strongSpeed = 0.0f;
            float weakSpeed = 0.0f;
            
            // Both tracks active with a large steer: the tracks get equal and opposite ratios, so
            // the machine spins about its own axis.
            if (bothActive)
            {
                // Las orugas giran en sentidos opuestos
                strongSpeed = counterRotationTurnGearRange * direction;
                weakSpeed = -counterRotationTurnGearRange * direction;
            }
            else
            {
                // solo una se gira → se gira en el sitio cuando no tienes input en x
                strongSpeed = strongSingleTrackGearRange;
                weakSpeed = -weakSingleTrackGearRange;
            }
            
            gearTarget_Left = steerSign > 0 ? strongSpeed : weakSpeed;
            gearTarget_Right = steerSign > 0 ? weakSpeed : strongSpeed;
        }

        // Caso 3: Movimiento recto 
        else
        {
            gearTarget_Left = verticalInput;
            gearTarget_Right = verticalInput;
        }
        
        // Lerp entre target actual y el del frame anterior para los cambios de dirección
        gearTarget_Left = Mathf.Lerp(previousLeftTrack, gearTarget_Left, Time.deltaTime * counterRotationLerpSpeed);
        gearTarget_Right = Mathf.Lerp(previousRightTrack, gearTarget_Right, Time.deltaTime * counterRotationLerpSpeed);

        // Guardar el valor del frame actual para la siguiente iteración
        previousLeftTrack = gearTarget_Left;
        previousRightTrack = gearTarget_Right;
        
        print($"NormalizedSidewaysInput {NormalizedSidewaysInput} targetLeftTrack {gearTarget_Left} targetRightTrack {gearTarget_Right}");

        ApplyTracks(gearTarget_Left, gearTarget_Right);
    }

    private void ApplyTracks(float left, float right)
    {
        SetGearDirectionTracks(left, right);
        
        if (steeringComponent != null)
        {
            steeringComponent.SelectSteerDirection( NormalizedSidewaysInput, isSteering);
        }
    }

    float throttleValue = 0;
    private void UpdateTrackAnimations()
    {
        // Caso giro suave: ambos lados activos y hay giro lateral
        if (isTurning && isSteering)
        {
            // In a gentle turn each side's animation uses the opposite side's ratio, since a
            // larger ratio here means the wheel turns more slowly.
            SetLeftTrackAnimValue( _rightGearRange, _normalizedSpeed * animationMod);
            SetRightTrackAnimValue( _leftGearRange, _normalizedSpeed * animationMod);
            
        }
        else if (!isTurning)
        {
            float animationMultiplier;
            animationMultiplier = _normalizedSpeed * animationMod;
            
            // A side with no input gets a zero multiplier, so its chain stays still even if its
            // ratio is nonzero.
            SetLeftTrackAnimValue( _leftGearRange ,leftInput != 0 ? animationMultiplier : 0);
            SetRightTrackAnimValue( _rightGearRange ,rightInput != 0 ? animationMultiplier : 0);
        }
       
        else if (isTurning)
        {
            float animationMultiplier;
            
            Vector3 angularMagnitude = _bodyRigidbody.AngularVelocity;
            angularMagnitude = angularMagnitude.normalized;
            
            // Mapeo del throttle a una cuerva entre las constantes de animación AnimationTurningModLow /  animationTurningModMax
            animationMultiplier = angularMagnitude.magnitude * Mathf.Lerp(animationTurningModLow, animationTurningModMax, throttleValue);
            
            SetLeftTrackAnimValue( _leftGearRange ,leftInput != 0 ? animationMultiplier : 0);
            SetRightTrackAnimValue( _rightGearRange ,rightInput != 0 ? animationMultiplier : 0);
            
        }

    }

    public void SetGearDirectionTracks(float leftGearRange, float rightGearRange)
    {
        // The brakes hold only while both targets are exactly zero; any nonzero track value,
        // however small, releases the brakes on both sides at once.
        SetBrake( leftGearRange == 0 && rightGearRange == 0 ? 1 : 0);

        // The ratio is pushed to the nine wheel gears only when the value changes, so an unchanged
        // target costs no native calls. The clutch is opened first so the ratio change never lands
        // on an engaged clutch.
        if (_leftGearRange != leftGearRange)
        {
            SetLeftClutch(false); // Desactivamos el embrague para replicar el comportamiento real del motor cuando se cambia la dirección repentinamente
            _leftGearRange = leftGearRange;
            SetGearValueLeft(_leftGearRange);
        }
        if (_rightGearRange != rightGearRange)
        {
            SetRightClutch(false); // Desactivamos el embrague para replicar el comportamiento real del motor cuando se cambia la dirección repentinamente
            _rightGearRange = rightGearRange;
            SetGearValueRight(_rightGearRange);
        }

        // The clutch is re-engaged right after the ratio change whenever the track is nonzero, so
        // the open clutch from above lasts no longer than this call.
        SetLeftClutch(leftGearRange != 0);
        SetRightClutch(rightGearRange != 0);

        SetTracksThrottle(leftGearRange != 0 || rightGearRange != 0);

        UpdateTrackAnimations();
    }

    void SetTracksThrottle(bool trackInput)
    {
        // Throttle falls back to zero whenever neither track has input, so the engine idles with
        // the tracks stopped.
        throttleValue = 0f;

        if (trackInput)
        {
            // The gearbox ratio is mirrored inside its range, so the lowest ratio gives the
            // highest throttle. Example: min 1, max 5, ratio 2 gives 5 - 2 + 1 = 4, which maps to
            // 0.75. That is then mapped into minThrottleReference..maxThrottleReference.
            float value = MathUtils.Scale(excavatorGearBox.maxGearRatio - excavatorGearBox.gearRatio + excavatorGearBox.minGearRatio, excavatorGearBox.minGearRatio, excavatorGearBox.maxGearRatio, 0, 1);
            throttleValue = MathUtils.Scale(value, 0, 1, minThrottleReference, maxThrottleReference);
        }
        
        _combustionEngine.setThrottle(throttleValue);
    }

    /// <summary>
    /// All nine wheel gears on a side share one ratio, so the whole track runs at a single speed.
    /// </summary>
    void SetGearValueLeft(float value)
    {
        foreach (var gear in _leftGears)
        {
            gear.setGearRatio(value);
        }
    }

    void SetGearValueRight(float value)
    {
        foreach (var gear in _rightGears)
        {
            gear.setGearRatio(value);
        }
    }
}
