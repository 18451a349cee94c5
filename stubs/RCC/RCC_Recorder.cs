// Stand-in for the car-physics asset's recorder: keeps the car's poses each physics step and replays them onto it.
using System.Collections.Generic;
using UnityEngine;

public class RCC_Recorder : MonoBehaviour
{
    List<Vector3> positions = new List<Vector3>();
    List<Quaternion> rotations = new List<Quaternion>();
    bool recording, playing, loop, wasKinematic;
    int frame;
    Vector3 startPos;
    Quaternion startRot;
    Rigidbody rigid;

    public void Record(GifZone zone)
    {
        Stop();
        positions.Clear();
        rotations.Clear();
        recording = true;
    }

    // Ends recording or playback; after playback the car goes back to where it was.
    public void Stop()
    {
        recording = false;
        if (!playing)
            return;
        playing = false;
        transform.position = startPos;
        transform.rotation = startRot;
        if (rigid)
            rigid.isKinematic = wasKinematic;
    }

    public void Play(bool loop)
    {
        Stop();
        if (positions.Count == 0)
            return;
        this.loop = loop;
        frame = 0;
        playing = true;
        startPos = transform.position;
        startRot = transform.rotation;
        rigid = GetComponent<Rigidbody>();
        if (rigid)
        {
            wasKinematic = rigid.isKinematic;
            rigid.isKinematic = true;
            rigid.velocity = Vector3.zero;
        }
    }

    void FixedUpdate()
    {
        if (recording)
        {
            positions.Add(transform.position);
            rotations.Add(transform.rotation);
        }
        else if (playing)
        {
            if (frame >= positions.Count)
            {
                if (!loop)
                {
                    Stop();
                    return;
                }
                frame = 0;
            }
            transform.position = positions[frame];
            transform.rotation = rotations[frame];
            frame++;
        }
    }
}
