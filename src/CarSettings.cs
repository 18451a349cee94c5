using System;

/// <summary>
/// One car's look and tuning.
/// </summary>
[Serializable]
public class CarSettings
{
    public Garage.AwalibleVehicles CarName;
    public string fullName;
    public float accelerationRating = 5;
    public Painter.AwalibleColors BodyColor;
    public Painter.AwalibleColors WheelsColor;

    //Styling: variant indices
    public int BodyItem, HoodItem, RoofItem, SpoilerItem, WheelsItem;

    //Tuning
    public float Mass = 1350;
    public float EngineTorque = 2000;
    public float MaxSpeed = 220;
    public float BrakeTorque = 2000;
    public float GearShiftingDelay = 0.25f;
    public float SteerAngle = 40;
    public float HighSpeedSteerAngle = 15;
    public float HighSpeedSteerAngleAtSpeed = 100;
    // Half the distance between the left and right wheels.
    public float TrackWidth = 0.8f;
    public float Spring = 35000;
    public float Damper = 1500;
    public float TargetPosition = 0.5f;

    public int[] GetStylingItems()
    {
        return new int[] { BodyItem, HoodItem, RoofItem, SpoilerItem, WheelsItem };
    }

    /// <summary>
    /// In the order CarGameManager.Configure reads them.
    /// </summary>
    public float[] GetTunning()
    {
        return new float[] { Mass, EngineTorque, MaxSpeed, BrakeTorque, GearShiftingDelay, SteerAngle,
            HighSpeedSteerAngle, HighSpeedSteerAngleAtSpeed, TrackWidth, Spring, Damper, TargetPosition };
    }
}
