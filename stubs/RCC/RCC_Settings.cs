// Stand-in for the car-physics asset's settings object: the game's options in one shared instance.
public class RCC_Settings
{
    static RCC_Settings instance;

    public static RCC_Settings Instance
    {
        get
        {
            if (instance == null)
                instance = new RCC_Settings();
            return instance;
        }
    }

    public Options GameSettings = new Options();

    [System.Serializable]
    public class Options
    {
        public bool CamRotationX, CamRotationY = true, CamRotationZ;
        public bool Shadows = true, Flares = true, HandbrakeAsBrake, Instructor = true, Effects = true;
        public int ControlType, CamType;
    }
}
