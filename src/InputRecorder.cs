/*
 * Records a car's chassis pose and four wheel-model poses every physics step. When the car crosses
 * a Finish trigger, it saves them to a per-scene binary ghost file, and it can later load that
 * file to replay the run as a ghost. With record set, FixedUpdate samples into RecordedPositions,
 * and OnTriggerEnter stops sampling and writes the file through SaveNewGhost and SaveData. With
 * Load set, Start reads the file back through LoadData and GetData and turns the car into a
 * kinematic, untagged object with its controller off. If play is also set, ReplayGhost then
 * applies one frame per physics step.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InputRecorder : MonoBehaviour
{
    class PlayerInput
    {
        public float gasInput;
        public float brakeInput;
        public float steerInput;
        public float handbrakeInput;
        public PlayerInput(float _gasInput, float _brakeInput, float _steerInput, float _handbrakeInput)
        {
            gasInput = _gasInput;
            brakeInput = _brakeInput;
            steerInput = _steerInput;
            handbrakeInput = _handbrakeInput;
        }
    }
    /// <summary>
    /// A snapshot of one physics step. It reads the first four wheel colliders, so the car needs at
    /// least four.
    /// </summary>
    class PlayerPositions
    {
        public Vector3 pos;
        public Quaternion rot;
        public Vector3[] wheelsPos = new Vector3[4];
        public Quaternion[] wheelsRot = new Quaternion[4];
        public PlayerPositions(Vector3 _pos, Quaternion _rot, RCC_WheelCollider[] _wheels)
        {
            pos = _pos;
            rot = _rot;
            for(int i = 0; i < 4; i++)
            {
                wheelsPos[i] = _wheels[i].wheelModel.position;
                wheelsRot[i] = _wheels[i].wheelModel.rotation;
            }
        }
    }
    /// <summary>
    /// Rebuilds a frame from the flat arrays of a loaded ghost. Rotations come back from Euler
    /// angles, which give the same orientation as the stored quaternion; exactly four wheels and
    /// three values each are expected.
    /// </summary>
    class SavedDataToGame
    {
        public Vector3 pos;
        public Quaternion rot;
        public Vector3[] wheelsPos = new Vector3[4];
        public Quaternion[] wheelsRot = new Quaternion[4];

        public SavedDataToGame(float[] p, float[] r, float[][] wheelsP, float[][] wheelsR)
        {
            pos = new Vector3(p[0], p[1], p[2]);
            rot = Quaternion.Euler(new Vector3(r[0], r[1], r[2]));
            for (int i = 0; i < 4; i++)
            {
                wheelsPos[i] = new Vector3(wheelsP[i][0], wheelsP[i][1], wheelsP[i][2]);
                wheelsRot[i] = Quaternion.Euler(new Vector3(wheelsR[i][0], wheelsR[i][1], wheelsR[i][2]));
            }
        }
    }

    List<PlayerInput> Inputs = new List<PlayerInput>();
    List<PlayerPositions> RecordedPositions = new List<PlayerPositions>();
    [System.Serializable]
    class Ghost
    {
        public int CarPosition;
        public float[][] positions;
        public float[][] rotations;
        public float[][][] wheelsPos;
        public float[][][] wheelsRot;
    }
    PlayerPositions[] SavedGhost;
    Vector3 startPos;
    Quaternion startRot;
    float time;
    SavedDataToGame[] GhostFrames;
    public bool record;
    public bool play;
    public bool Load;

    RCC_CarControllerV3 carController;
    Transform car;

    SavedDataToGame[] GetData(float[][] p, float[][] r, float[][][] wp, float[][][] wr)
    {
        // Assumes all four arrays have at least p.Length entries, as LoadData provides.
        SavedDataToGame[] arr = new SavedDataToGame[p.Length];
        for (int i = 0; i < p.Length; i++)
        {
            arr[i] = new SavedDataToGame(p[i], r[i], wp[i], wr[i]);
        }
        return arr;
    }

    Ghost SaveNewGhost(PlayerPositions[] p)
    {
        // Flattens each frame into x, y, z triples, with rotations as Euler angles in degrees;
        // CarPosition is left at 0.
        Ghost currentGhost = new Ghost();
        currentGhost.positions = new float[p.Length][];
        currentGhost.rotations = new float[p.Length][];
        currentGhost.wheelsPos = new float[p.Length][][];
        currentGhost.wheelsRot = new float[p.Length][][];

        for (int i = 0; i < p.Length; i++)
        {
            currentGhost.positions[i] = new float[3];
            currentGhost.rotations[i] = new float[3];
            for (int j = 0; j < 3; j++)
            {
                if (j == 0)
                {
                    currentGhost.positions[i][j] = p[i].pos.x;
                    currentGhost.rotations[i][j] = p[i].rot.eulerAngles.x;
                }
                if (j == 1)
                {
                    currentGhost.positions[i][j] = p[i].pos.y;
                    currentGhost.rotations[i][j] = p[i].rot.eulerAngles.y;
                }
                if (j == 2)
                {
                    currentGhost.positions[i][j] = p[i].pos.z;
                    currentGhost.rotations[i][j] = p[i].rot.eulerAngles.z;
                }
            }
            currentGhost.wheelsPos[i] = new float[4][];
            currentGhost.wheelsRot[i] = new float[4][];
            for(int wi = 0; wi < 4; wi++)
            {
                currentGhost.wheelsPos[i][wi] = new float[3];
                currentGhost.wheelsRot[i][wi] = new float[3];
                for(int j = 0; j < 3; j++)
                {
                    if (j == 0)
                    {
                        currentGhost.wheelsPos[i][wi][j] = p[i].wheelsPos[wi].x;
                        currentGhost.wheelsRot[i][wi][j] = p[i].wheelsRot[wi].eulerAngles.x;
                    }
                    if (j == 1)
                    {
                        currentGhost.wheelsPos[i][wi][j] = p[i].wheelsPos[wi].y;
                        currentGhost.wheelsRot[i][wi][j] = p[i].wheelsRot[wi].eulerAngles.y;
                    }
                    if (j == 2)
                    {
                        currentGhost.wheelsPos[i][wi][j] = p[i].wheelsPos[wi].z;
                        currentGhost.wheelsRot[i][wi][j] = p[i].wheelsRot[wi].eulerAngles.z;
                    }
                }
            }
        }
        return currentGhost;
    }

    static void WriteFloats(BinaryWriter writer, float[] values)
    {
        // The length prefix lets ReadFloats size the array before reading; each array costs 4
        // bytes plus 4 per value.
        writer.Write(values.Length);
        for (int i = 0; i < values.Length; i++)
            writer.Write(values[i]);
    }

    static float[] ReadFloats(BinaryReader reader)
    {
        float[] values = new float[reader.ReadInt32()];
        for (int i = 0; i < values.Length; i++)
            values[i] = reader.ReadSingle();
        return values;
    }

    void SaveData(PlayerPositions[] p)
    {
        // File layout: CarPosition and the frame count as ints, then for each frame the position
        // and rotation arrays, the wheel count, and a position and rotation array per wheel. With
        // four wheels a frame is 16 + 16 + 4 + 4 * 32 = 164 bytes, so 100 frames make an 8 + 16400
        // = 16408 byte file.
        Ghost currentGhost = SaveNewGhost(p);

        // A relative path resolves against the process working directory, so the Saves folder is
        // created there.
        if (!Directory.Exists("Saves"))
        {
            Directory.CreateDirectory("Saves");
        }

        // One file per scene; File.Create overwrites an earlier ghost of the same scene.
        using (BinaryWriter writer = new BinaryWriter(File.Create("Saves/" + SceneManager.GetActiveScene().name + ".ghost")))
        {
            writer.Write(currentGhost.CarPosition);
            writer.Write(currentGhost.positions.Length);
            for (int i = 0; i < currentGhost.positions.Length; i++)
            {
                WriteFloats(writer, currentGhost.positions[i]);
                WriteFloats(writer, currentGhost.rotations[i]);
                writer.Write(currentGhost.wheelsPos[i].Length);
                for (int wi = 0; wi < currentGhost.wheelsPos[i].Length; wi++)
                {
                    WriteFloats(writer, currentGhost.wheelsPos[i][wi]);
                    WriteFloats(writer, currentGhost.wheelsRot[i][wi]);
                }
            }
        }
    }
    Ghost LoadData()
    {
        Ghost savedGhost = new Ghost();
        // Reads fields in exactly the order SaveData writes them. File.Open with FileMode.Open
        // throws if the scene has no ghost file.
        using (BinaryReader reader = new BinaryReader(File.Open("Saves/" + SceneManager.GetActiveScene().name + ".ghost", FileMode.Open)))
        {
            savedGhost.CarPosition = reader.ReadInt32();
            int count = reader.ReadInt32();
            savedGhost.positions = new float[count][];
            savedGhost.rotations = new float[count][];
            savedGhost.wheelsPos = new float[count][][];
            savedGhost.wheelsRot = new float[count][][];
            for (int i = 0; i < count; i++)
            {
                savedGhost.positions[i] = ReadFloats(reader);
                savedGhost.rotations[i] = ReadFloats(reader);
                int wheels = reader.ReadInt32();
                savedGhost.wheelsPos[i] = new float[wheels][];
                savedGhost.wheelsRot[i] = new float[wheels][];
                for (int wi = 0; wi < wheels; wi++)
                {
                    savedGhost.wheelsPos[i][wi] = ReadFloats(reader);
                    savedGhost.wheelsRot[i][wi] = ReadFloats(reader);
                }
            }
        }
        return savedGhost;
    }

    // Use this for initialization
    void Start()
    {
        carController = GetComponent<RCC_CarControllerV3>();
        // Poses are read from and written to the chassis transform, not to this object's root.
        car = carController.chassis.transform;
        startPos = transform.position;
        startRot = transform.rotation;
        if (Load)
        {
            Ghost tempGhost = LoadData();
            GhostFrames = GetData(tempGhost.positions, tempGhost.rotations, tempGhost.wheelsPos, tempGhost.wheelsRot);
            // Kinematic so physics does not move it, untagged so tag checks no longer match it,
            // and with the controller off so it does not drive.
            GetComponent<Rigidbody>().isKinematic = true;
            gameObject.tag = "Untagged";
            carController.enabled = false;
            if (play)
                StartCoroutine(ReplayGhost());
        }
    }



    private void OnTriggerEnter(Collider obj)
    {
        // Crossing a Finish trigger ends the recording and saves the samples.
        if (obj.tag == "Finish" && record)
        {
            record = false;
            SaveData(RecordedPositions.ToArray());
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Applies one stored frame per physics step, the same rate at which FixedUpdate sampled them.
    /// Clearing play stops it early, and play is false once it ends.
    /// </summary>
    IEnumerator ReplayGhost()
    {
        int i = 0;
        while (i < GhostFrames.Length && play)
        {
            car.position = GhostFrames[i].pos;
            car.rotation = GhostFrames[i].rot;
            for (int j = 0; j < 4; j++)
            {
                carController.allWheelColliders[j].wheelModel.transform.position = GhostFrames[i].wheelsPos[j];
                carController.allWheelColliders[j].wheelModel.transform.rotation = GhostFrames[i].wheelsRot[j];
            }
            yield return new WaitForFixedUpdate();
            i++;
        }
        print(time);
        play = false;
    }

    IEnumerator ReplayRecorded()
    {
        int i = 0;
        while (i < RecordedPositions.Count && play)
        {
            car.position = RecordedPositions[i].pos;
            car.rotation = RecordedPositions[i].rot;
            for (int j = 0; j < 4; j++)
            {
                carController.allWheelColliders[j].wheelModel.transform.position = RecordedPositions[i].wheelsPos[j];
                carController.allWheelColliders[j].wheelModel.transform.rotation = RecordedPositions[i].wheelsRot[j];
            }
            // The last frame skips the wait, so the coroutine finishes in the same step that
            // applies the final pose.
            if(i != RecordedPositions.Count -1)
            yield return new WaitForFixedUpdate();
            i++;
        }
        print(time);
        play = false;
    }

    /// <summary>
    /// Feeds one stored input set per physics step into the controller, so the car drives itself
    /// from the recorded inputs.
    /// </summary>
    IEnumerator Replay()
    {
        int i = 0;
        while (i < Inputs.Count && play)
        {
            carController.gasInput = Inputs[i].gasInput;
            carController.brakeInput = Inputs[i].brakeInput;
            carController.steerInput = Inputs[i].steerInput;
            carController.handbrakeInput = Inputs[i].handbrakeInput;
            yield return new WaitForFixedUpdate();
            i++;
        }
        play = false;
    }

    void FixedUpdate()
    {
        if (record)
        {
            // One sample per physics step, the rate at which ReplayGhost plays them back.
            RecordedPositions.Add(new PlayerPositions(car.position, car.rotation, carController.allWheelColliders));
        }
    }
}
