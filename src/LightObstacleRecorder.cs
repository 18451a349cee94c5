using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a light obstacle's poses each physics step and plays them back once, like the car
/// recorder.
/// </summary>
public class LightObstacleRecorder : MonoBehaviour
{
    List<Vector3> positions = new List<Vector3>();
    List<Quaternion> rotations = new List<Quaternion>();
    bool recording, playing;
    int frame;
    Rigidbody rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void Record()
    {
        Stop();
        positions.Clear();
        rotations.Clear();
        recording = true;
    }

    public void Stop()
    {
        recording = false;
        if (playing)
        {
            playing = false;
            rb.isKinematic = false;
        }
    }

    /// <summary>
    /// From the first kept pose; the body is kinematic meanwhile so that nothing pushes it off
    /// the replay.
    /// </summary>
    public void Play()
    {
        Stop();
        if (positions.Count == 0)
        {
            return;
        }
        frame = 0;
        playing = true;
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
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
            transform.position = positions[frame];
            transform.rotation = rotations[frame];
            frame++;
            if (frame == positions.Count)
            {
                Stop();
            }
        }
    }
}
