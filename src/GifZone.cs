/*
 * Records a short replay of all racers when a player car drives through this trigger, then lets
 * that replay loop while chosen cameras view it. The first Player or BetPlayer car to enter adds
 * an RCC_Recorder to every racer and registers the zone with the level UI. Recording ends when
 * that car leaves or after maxtime seconds, whichever comes first. Dynamic obstacles entering the
 * zone get their own recorder so they move during the replay. NextCam and PrevCam pick the viewing
 * camera, which LateUpdate keeps aimed at the recorded car.
 */
using System.Collections.Generic;
using UnityEngine;

public class GifZone : MonoBehaviour {


    public ReplayCamera[] cams;

    [System.Serializable]
    public class ReplayCamera
    {
        public Camera cam;
        public bool followTarget;
        public bool smoothFollow;
        public float smoothFollowSpeed;
    }

    public float maxtime = 3;
    bool isrecorded = false;
    RCC_Recorder[] rec;
    bool recorded = false;
    Vector3 camStartPos;
    Quaternion camStartRot;
    bool Replaying;
    int currentCamId = -1;
    LevelManager lm;
    bool isRecording;
    Transform target;
    string BetPlayerString = "BetPlayer";
    string PlayerString = "Player";
    // Use this for initialization
    void Start () {
        // With no cameras set up, the main camera becomes the only entry, with following off.
        if(cams.Length == 0)
        {
            cams = new ReplayCamera[1];
            cams[0] = new ReplayCamera() { cam = Camera.main };
        }
	}

    /// <summary>
    /// Steps forward and enables only the new camera; stepping past the last one disables all
    /// cameras and returns false. With fromFirst the index restarts, so the first camera is chosen.
    /// </summary>
    public bool NextCam(bool fromFirst = false)
    {
        if(fromFirst)
            currentCamId = -1;

        currentCamId++;

        if (currentCamId < cams.Length)
        {
            disableExcept(currentCamId);
            return true;
        }
        else
        {
            disableAll();
            return false;
        }
    }

    private void disableExcept(int id)
    {
        for (int i = 0; i < cams.Length; i++)
        {
            if (i != id && cams[i].cam.enabled)
            {
                cams[i].cam.enabled = false;
            }
        }
        cams[id].cam.enabled = true;
    }
    private void disableAll()
    {
        for (int i = 0; i < cams.Length; i++)
        {
            if (cams[i].cam.enabled)
            {
                cams[i].cam.enabled = false;
            }
        }
    }

    public bool PrevCam(bool fromLast = false)
    {
        // Mirror of NextCam: fromLast starts from the last camera, and stepping below 0 disables
        // all cameras and returns false.
        if (fromLast)
            currentCamId = cams.Length;

        currentCamId--;

        if (currentCamId >= 0)
        {
            disableExcept(currentCamId);
            return true;
        }
        else
        {
            disableAll();
            return false;
        }
    }

    private void LateUpdate()
    {
        // While Replaying, currentCamId is used as an index, so NextCam or PrevCam must already
        // have picked a camera.
        if (Replaying
            && cams[currentCamId].followTarget)
        {
            if (cams[currentCamId].smoothFollow)
            {
                
                Quaternion rotation = Quaternion.LookRotation(target.position - cams[currentCamId].cam.transform.position);
                // Each frame turns a fraction Time.deltaTime * smoothFollowSpeed of the way; a
                // speed of 5 at 60 fps gives about 8%.
                cams[currentCamId].cam.transform.rotation = Quaternion.Lerp(cams[currentCamId].cam.transform.rotation, rotation, Time.deltaTime * cams[currentCamId].smoothFollowSpeed);
                
            } else
            {
                cams[currentCamId].cam.transform.LookAt(target);
            }
        }
    }

    List<DynamicObstacle> obstacles = new List<DynamicObstacle>();
    List<LightObstacleRecorder> obstacleRecorders = new List<LightObstacleRecorder>();

    void StopRecord()
    {
        // Guarded so that both the exit trigger and the scheduled Invoke can call it; whichever
        // comes second does nothing.
        if (isRecording)
        {
            isRecording = false;
            // isrecorded stays set, so the zone records only once.
            isrecorded = true;
            for (int i = 0; i < rec.Length; i++)
            {
                rec[i].Stop();
            }
            for(int i = 0; i < obstacleRecorders.Count; i++)
            {
                obstacleRecorders[i].Stop();
            }
        }
    }

    public void Stop()
    {
        // Stops the racer recorders only; the obstacle recorders are left as they are.
        Replaying = false;
        for (int i = 0; i < rec.Length; i++)
        {
            rec[i].Stop();
        }
    }

    public void AllObstaclesOnStart()
    {
        for (int i = 0; i < obstacleRecorders.Count; i++)
        {
            obstacleRecorders[i].Play();
        }
    }

    public void LoopReplay()
    {
        
        Replaying = true;
            for (int i = 0; i < rec.Length; i++)
            {
                rec[i].Play(true);
            }
    }

    private bool CheckObstacle(DynamicObstacle newObstacle)
    {
        // Any non-null obstacle returns true, whether new or already known, so OnTriggerEnter
        // never handles it as a car. A new obstacle is tracked and given a recorder just once.
        if (newObstacle == null)
            return false;
        if (obstacles.Contains(newObstacle))
        {
            return true;
        }
        obstacles.Add(newObstacle);

        var recorder = newObstacle.gameObject.AddComponent<LightObstacleRecorder>();
        obstacleRecorders.Add(recorder);
        return true;
    }

    private void OnTriggerEnter(Collider c)
    {
        if (CheckObstacle(c.GetComponent<DynamicObstacle>()))
        {
            return;
        }

        if (!isRecording)
        {
            CarGameManager car = c.GetComponentInParent<CarGameManager>();
            if (car == null)
                return;
            print("Temp is" + car.gameObject.name);
            if (car.CompareTag(BetPlayerString)
                || car.CompareTag(PlayerString))
            {
                target = car.transform;
                // The first entry starts the recording; a later entry during a replay restarts the
                // obstacle playback.
                if (!isrecorded)
                {
                    isRecording = true;
                    lm = car.lm;
                    lm.gameUI.replayZones.Add(this);
                    // One recorder per racer, sized from the racer list at this moment.
                    rec = new RCC_Recorder[lm.Racers.Count];
                    for (int i = 0; i < lm.Racers.Count; i++)
                    {
                        rec[i] = lm.Racers[i].gameObject.AddComponent<RCC_Recorder>();
                        rec[i].Record(this);
                    }
                    for (int i = 0; i < obstacleRecorders.Count; i++)
                    {
                        obstacleRecorders[i].Record();
                    }
                    // Caps the recording at maxtime seconds even if the car stays inside; Invoke
                    // calls the method by its name.
                    Invoke("StopRecord", maxtime);
                }
                else if (Replaying)
                {
                    for (int i = 0; i < obstacleRecorders.Count; i++)
                    {
                        obstacleRecorders[i].Play();
                    }
                }
            }
        }
    }

    private void OnTriggerExit(Collider c)
    {
        if (isRecording)
        {
            CarGameManager car = c.GetComponentInParent<CarGameManager>();
            if (car == null)
                return;
            if (car.CompareTag(BetPlayerString)
                || car.CompareTag(PlayerString))
            {
                // Only a player car leaving ends the recording early; other racers leaving have no
                // effect.
                StopRecord();
            }
        }
    }
}
