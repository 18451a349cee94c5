// Stand-in for the car-physics asset's car controller: a plain kinematic car driven through its rigidbody's velocity.
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class RCC_CarControllerV3 : MonoBehaviour
{
    public float gasInput, brakeInput, steerInput, handbrakeInput;
    public float engineTorque = 2000f, maxspeed = 220f, brakeTorque = 2000f, gearShiftingDelay = 0.25f;
    public float steerAngle = 40f, orgSteerAngle, highspeedsteerAngle = 15f, highspeedsteerAngleAtspeed = 100f;
    public bool canControl = true, useHandbrake, automaticGear = true, runEngineAtAwake = true, AIController, AllowOffroad = true;
    // km/h
    public float speed;
    public bool driftingNow;
    public float driftCounter;
    public Rigidbody rigid;
    public GameObject chassis;
    /// <summary>
    /// COM is only held here and never applied, whereas the real controller sets the rigidbody's
    /// centre of mass from it.
    /// </summary>
    public Transform COM;
    public WheelCollider FrontLeftWheelCollider, FrontRightWheelCollider, RearLeftWheelCollider, RearRightWheelCollider;
    public Transform FrontLeftWheelTransform, FrontRightWheelTransform, RearLeftWheelTransform, RearRightWheelTransform;
    public RCC_WheelCollider[] allWheelColliders = new RCC_WheelCollider[0];
    public CarGameManager cgm;
    public CarLights ls;
    public RPM rpm;

    // Drive force per torque over mass (gearing / wheel radius), brake force likewise, rolling loss and side grip in m/s².
    const float Drive = 3.5f, Brakes = 5f, Rolling = 0.3f, Grip = 12f;
    Queue<float[]> delayed;
    int delay, gear;
    bool drag, dragPlayer;
    float shiftTimer, rolled;

    void Awake()
    {
        rigid = GetComponent<Rigidbody>();
        delayed = new Queue<float[]>();
        SetupCarSystems();
    }

    public void Init(CarGameManager manager)
    {
        cgm = manager;
        rigid = GetComponent<Rigidbody>();
    }

    public void SetupCarSystems()
    {
        if (allWheelColliders.Length == 0)
            allWheelColliders = GetComponentsInChildren<RCC_WheelCollider>();
        if (orgSteerAngle <= 0f)
            orgSteerAngle = steerAngle;
    }

    public void SetDelay(int steps)
    {
        delay = Mathf.Max(0, steps);
    }

    public void MakeCarForDrag(bool isPlayer)
    {
        drag = true;
        dragPlayer = isPlayer;
        if (!isPlayer)
            automaticGear = true;
    }

    void FixedUpdate()
    {
        if (!rigid || rigid.isKinematic)
        {
            speed = 0f;
            return;
        }
        // Speed carries over from the last step and is not read back from the rigidbody, so a
        // collision does not slow the car; the real controller measures speed from the rigidbody's
        // velocity.
        float dt = Time.fixedDeltaTime, v = speed / 3.6f, top = Mathf.Max(maxspeed, 1f), mass = Mathf.Max(rigid.mass, 1f);
        // Without control: no gas, full brake, wheels straight.
        float[] input = { 0f, 1f, 0f, 0f };
        if (canControl)
        {
            if (drag && !dragPlayer)
            {
                gasInput = 1f;
                brakeInput = 0f;
            }
            else if (!AIController)
            {
                float axis = CrossPlatformInputManager.GetAxis("Vertical");
                gasInput = Mathf.Clamp01(axis);
                brakeInput = Mathf.Clamp01(-axis);
                steerInput = CrossPlatformInputManager.GetAxis("Horizontal");
                if (useHandbrake)
                {
                    handbrakeInput = brakeInput;
                    brakeInput = 0f;
                }
            }
            if (drag)
                steerInput = 0f;
            delayed.Enqueue(new[] { gasInput, brakeInput, Mathf.Clamp(steerInput, -1f, 1f), handbrakeInput });
            input = delayed.Count > delay ? delayed.Dequeue() : new float[4];
        }
        else
            delayed.Clear();

        // Six even gears; each upshift cuts the drive for gearShiftingDelay.
        int g = Mathf.Min(5, (int)(speed / top * 6f));
        if (g > gear)
            shiftTimer = gearShiftingDelay;
        if (g > gear || speed < gear * top / 6f - 10f)
            gear = g;
        shiftTimer -= dt;
        float acc = shiftTimer > 0f ? 0f : input[0] * Drive * engineTorque / mass * (1f - 0.5f * speed / top);
        float brake = (input[1] + 0.5f * input[3]) * Brakes * brakeTorque / mass;
        v = Mathf.Clamp(v + (acc - brake - Rolling) * dt, 0f, top / 3.6f);

        // Bicycle model; past the tyres' grip the car slides, scrubs speed and counts as drifting at speed.
        float wheelBase = 2.5f;
        if (FrontLeftWheelCollider && RearLeftWheelCollider)
            wheelBase = Mathf.Max(1f, transform.InverseTransformPoint(FrontLeftWheelCollider.transform.position).z - transform.InverseTransformPoint(RearLeftWheelCollider.transform.position).z);
        float angle = input[2] * Mathf.Lerp(steerAngle, highspeedsteerAngle, speed / Mathf.Max(highspeedsteerAngleAtspeed, 1f));
        float yaw = v * Mathf.Tan(angle * Mathf.Deg2Rad) / wheelBase;
        float limit = Grip * (1f - 0.5f * input[3]) / Mathf.Max(v, 1f);
        bool sliding = Mathf.Abs(yaw) > limit;
        yaw = Mathf.Clamp(yaw, -1.3f * limit, 1.3f * limit);
        if (sliding)
            v = Mathf.Max(0f, v - 3f * dt);
        speed = v * 3.6f;
        driftingNow = sliding && speed > 30f;
        if (driftingNow)
            driftCounter += dt;

        transform.rotation = transform.rotation * Quaternion.Euler(0f, yaw * Mathf.Rad2Deg * dt, 0f);
        // The whole velocity is replaced each step, which drops any fall or collision push,
        // whereas the real controller applies torque to its wheel colliders and lets physics move
        // the body.
        rigid.velocity = transform.forward * v;

        rolled += v * dt;
        foreach (RCC_WheelCollider w in allWheelColliders)
        {
            if (!w || !w.wheelCollider || !w.wheelModel)
                continue;
            bool front = w.wheelCollider == FrontLeftWheelCollider || w.wheelCollider == FrontRightWheelCollider;
            if (front)
                w.wheelCollider.steerAngle = angle;
            float spin = rolled / (w.wheelCollider.radius > 0f ? w.wheelCollider.radius : 0.35f) * Mathf.Rad2Deg % 360f;
            w.wheelModel.position = w.wheelCollider.transform.position;
            w.wheelModel.rotation = transform.rotation * Quaternion.Euler(spin, front ? angle : 0f, 0f);
        }
    }
}
