/*
 * Drives a garage camera rig that orbits and zooms around a vehicle. A drag gesture and preset
 * views write a target yaw and pitch into dif, plus a target orthographic size, field of view and
 * focus transform. LateUpdate eases the rig toward these targets every frame: yaw goes to
 * RotationObject, pitch goes to pivot, and pivot's first child slides to the focus point. Each
 * preset keeps the turns the player has already made through xAngle, and switching a preset off
 * falls back to resetView. A coroutine supplies a small random jitter, and the view drifts around
 * on its own after idle seconds.
 */
using UnityEngine;
using System.Collections;


public class GarageCamera : MonoBehaviour
{
    public Transform pivot;
    public Transform CenterPosition;
    public Transform WheelsPosition;
    public Transform RotationObject;
    public Transform RoofPos;
    public Transform SpoilerPos;
    public Transform HoodPos;
    public Transform TuningPosition;

    Camera cam;
    Garage g;
    Vector3 mPos;
    Vector3 dif;
    Vector3 startView = new Vector3(155, 10, 0);
    Transform camPositionTarget;



    FocusedOn focus;
    /// <summary>
    /// Starting at 3.1 means the idle drift in LateUpdate begins 6.1 seconds after level load,
    /// unless PointerExit or resetView moves it.
    /// </summary>
    float LastPlayerInputTime = 3.1f;
    private bool isPointerInZone;

    public bool StylingMode;
    public bool ViewMode;
    public bool TuningMode;

    public void StartDrag()
    {
        mPos = Input.mousePosition;
        isPointerInZone = true;
    }

    public void Drag()
    {
        if (isPointerInZone)
        {
            // Every 7.25 pixels of pointer travel turns the target one degree. Dragging right
            // lowers the yaw and dragging down raises the pitch, which LateUpdate clamps to 1..55.
            dif = new Vector3(dif.x - (Input.mousePosition.x - mPos.x) / 7.25f, dif.y + (mPos.y - Input.mousePosition.y) / 7.25f, dif.z);
            mPos = Input.mousePosition;
        }
    }

    public void PointerExit()
    {
        // Leaving the zone restarts the idle timer. StartDrag does not, but the drift is off while
        // the pointer is inside the zone.
        LastPlayerInputTime = Time.timeSinceLevelLoad;
        isPointerInZone = false;
    }

    public void ChangeStylingMode(bool toggle)
    {
        StylingMode = toggle;
        if (!toggle)
            resetView();
    }

    private enum FocusedOn
    {
        Body,
        Roof,
        Hood,
        Spoiler,
        Wheels
    }

    Vector3 camPosVelocity = Vector3.zero;

    private void Awake()
    {
        startView = new Vector3(155, 10, 0);
        // The float cast avoids integer division, e.g. 1920/1080 gives 1.78 instead of 1.
        extraOrtho = GetCamOrtho((float)Screen.width / Screen.height);
        g = pivot.GetComponent<Garage>();
        camPos = transform;
        camOffset = pivot.GetChild(0);
        dif = startView;
        cam = GetComponentInChildren<Camera>();
        LastPlayerInputTime = 3.1f;
        yaw = dif.x;
        pitch = dif.y;
        toOrtho = 2 + extraOrtho;
        toFOV = startFOV = 15;
        startOrtho = 2 + extraOrtho;
        camPositionTarget = CenterPosition;
        // Runs for the object's lifetime, feeding shakePos to LateUpdate.
        StartCoroutine(GetNewPos());
    }

    IEnumerator GetNewPos()
    {
        while (true)
        {
            shakePos = Random.insideUnitSphere * 0.05f;
            // The integer overload of Random.Range excludes the upper bound, so the jitter target
            // changes every 2 or 3 seconds.
            yield return new WaitForSeconds(Random.Range(2, 4));
        }
    }

    public void resetView()
    {
      
        LastPlayerInputTime = Time.timeSinceLevelLoad;
        Focused = false;
        // Returns to the start angle within the current turn. With dif.x at 500, xAngle gives 360
        // and the target yaw becomes 515, so the camera does not unwind through whole turns.
        dif = new Vector3(startView.x + xAngle(), startView.y, startView.z);
        toOrtho = startOrtho;
        toFOV = startFOV;
        camPositionTarget = CenterPosition;
    }

    public float xAngle()
    {
        // Rounds dif.x down to a multiple of 360: 500 gives 360, -100 gives -360 and -400 gives
        // -720.
        return 360 * ((int)dif.x / 360) - (dif.x < 0 ? 360 : 0);
    }

    public void TuningView(bool on)
    {
         
        TuningMode = on;
        if (on)
        {
            camPositionTarget = TuningPosition;
            dif = new Vector3(155 + xAngle(), 13, 0);
            toOrtho = 2.25f + extraOrtho;
        }
        else
            resetView();
    }

    public void WatchCarAround(bool enter)
    {
        ViewMode = enter;
        if (enter)
        {
            dif = new Vector3(155 + xAngle(), 13, 0);
            toOrtho = 1.5f + extraOrtho;
            toFOV = 12.5f;
            camPositionTarget = CenterPosition;
        }
        else resetView();
    }

    bool Focused = false;

    public void FreeWatch()
    {
        
        // Each call flips between a wide free view and the preset stored in focus.
        Focused = !Focused;
        if (Focused)
        {
            dif = new Vector3(155 + xAngle(), 13, 0);
            toOrtho = 2.1f + extraOrtho;
            toFOV = 14.5f;
            camPositionTarget = CenterPosition;
        }
        else
        {
            // WatchAtHood stores Roof and WatchAtRoof stores Hood, and these cases are crossed to
            // match. Each case therefore calls back the method that set that value.
            switch (focus)
            {
                case FocusedOn.Body:
                    WatchAtBody(true);
                    break;
                case FocusedOn.Hood:
                    WatchAtRoof(true);
                    break;
                case FocusedOn.Roof:
                    WatchAtHood(true);
                    break;
                case FocusedOn.Wheels:
                    WatchAtWheels(true);
                    break;
                case FocusedOn.Spoiler:
                    WatchAtSpoiler(true);
                    break;
            }
        }
    }

    public void WatchAtWheels(bool setFixed)
    {
        if (setFixed)
        {
            focus = FocusedOn.Wheels;
            dif = new Vector3(180 + xAngle(), 15, 0);
            toOrtho = 1.75f + extraOrtho;
            toFOV = 10;
            camPositionTarget = WheelsPosition;
        }
        else
            resetView();
    }

    public void WatchAtHood(bool setFixed)
    {
        if (setFixed)
        {
            focus = FocusedOn.Roof;
            // The focus point first moves to the centre of the fitted hood, so the view follows
            // whichever hood is on the car.
            HoodPos.position = g.CurrentVehicle.Hoods.GetCenterPosition();
            dif = new Vector3(150 + xAngle(), 20, 0);
            toOrtho = 1 + extraOrtho;
            toFOV = 7.5f;
            camPositionTarget = HoodPos;
        }
        else
            resetView();
    }

    public void WatchAtBody(bool setFixed)
    {
        if (setFixed)
        {
            focus = FocusedOn.Body;
            dif = new Vector3(160 + xAngle(), 13, 0);
            toOrtho = 1.75f + extraOrtho;
            toFOV = 12.5f;
            camPositionTarget = CenterPosition;
        }
        else resetView();
    }

    public void WatchAtSpoiler(bool setFixed)
    {
        if (setFixed)
        {
            focus = FocusedOn.Spoiler;
            SpoilerPos.position = g.CurrentVehicle.Spoilers.GetCenterPosition();
            dif = new Vector3(175 + xAngle(), 15, 0);
            camPositionTarget = SpoilerPos;
            toOrtho = 1f + extraOrtho;
            toFOV = 7.5f;
        }
        else
            resetView();
    }

    public void WatchAtRoof(bool setFixed)
    {
        if (setFixed)
        {
            focus = FocusedOn.Hood;
            RoofPos.position = g.CurrentVehicle.Roofs.GetCenterPosition();
            dif = new Vector3(160 + xAngle(), 16, 0);
            camPositionTarget = RoofPos;
            toFOV = 8;
            toOrtho = 1.25f + extraOrtho;
        }
        else
            resetView();
    }

    /// <summary>
    /// The painting presets leave focus unchanged, so a later FreeWatch returns to the last
    /// non-painting preset, which is Body at first.
    /// </summary>
    public void WatchAtBodyPainting(bool setFixed)
    {
        if (setFixed)
        {
            dif = new Vector3(145 + xAngle(), 13, 0);
            toOrtho = 2 + extraOrtho;
            toFOV = 12.5f;
            camPositionTarget = CenterPosition;
        }
        else resetView();
    }

    public void WatchAtWheelsPainting(bool setFixed)
    {
        if (setFixed)
        {
            dif = new Vector3(130 + xAngle(), 10, 0);
            toOrtho = 1.75f + extraOrtho;
            toFOV = 10;
            camPositionTarget = WheelsPosition;
        }
        else
            resetView();
    }

    #region Camera
    private Transform camOffset;
    private Transform camPos;
    float extraOrtho;
    Vector3 shakePos;
    Vector3 startPos;
    float startOrtho;
    float toOrtho;
    float startFOV;
    float toFOV;

    float GetCamOrtho(float ar)
    {
        // Only ratios between 1.45 and 1.55, or between 1.3 and 1.35, add 0.25 to every
        // orthographic size. All others, including the 1.55..1.65 and 1.75..1.8 bands, add 0.
        if (ar > 1.75f && ar < (1.75f + 0.05f) || ar > 1.55f && ar < 1.65f)
            return 0f;
        else
            if (ar > 1.45f && ar < 1.55f || ar > 1.3f && ar < (1.3f + 0.05f))
            return 0.25f;
        else
            return 0;
    }

    float CamDist = -45;

    Vector3 z = Vector3.zero;

    float idleTime;

    private void LateUpdate()
    {
        // The rig sits farther back for an orthographic camera, where distance does not change the
        // size of what is framed.
        if (cam.orthographic)
            CamDist = -45;
        else
            CamDist = -15;

        if (!ViewMode)
        {
            // Eases toward the jitter over about two seconds. The x and y of shakePos serve as a
            // tiny offset, and all three components serve as degrees of rotation.
            camPos.localPosition = Vector3.SmoothDamp(camPos.localPosition, new Vector3(shakePos.x, shakePos.y, CamDist), ref camPosVelocity, 2);
            camPos.localRotation = Quaternion.Euler(Mathf.SmoothDampAngle(camPos.localRotation.eulerAngles.x, shakePos.x , ref camRotVelocityX, 1),
                Mathf.SmoothDampAngle(camPos.localRotation.eulerAngles.y, shakePos.y, ref camRotVelocityY, 1),
                Mathf.SmoothDampAngle(camPos.localRotation.eulerAngles.z, shakePos.z,ref camRotVelocityZ, 1));
            if (!isPointerInZone && !StylingMode && !TuningMode)
            {
                idleTime = Time.timeSinceLevelLoad - LastPlayerInputTime;
                if (idleTime > 3)
                {
                    // Drift speed in degrees per second grows with idle time: 5 s idle gives 0.5,
                    // and from 20 s on it holds at 2.
                    dif.x += Time.deltaTime * Mathf.Clamp(idleTime / 10f, 0, 2);
                }
            }
        }

        // Every target is reached with a 0.3 s smoothing time, so a preset change glides rather
        // than jumps.
        camOffset.position = Vector3.SmoothDamp(camOffset.position, camPositionTarget.position, ref focusVelocity, 0.3f);
        cam.orthographicSize = Mathf.SmoothDamp(cam.orthographicSize, toOrtho, ref orthoVelocity, 0.3f);
        cam.fieldOfView = Mathf.SmoothDamp(cam.fieldOfView, toFOV, ref fovVelocity, 0.3f);
        // Clamping dif itself, not just the eased pitch, stops further drags from winding the
        // target past the limits.
        if (dif.y < 1)
            dif.y = 1;
        if (dif.y > 55)
            dif.y = 55;
        pitch = Mathf.SmoothDampAngle(pitch, dif.y, ref pitchVelocity, 0.3f);
        yaw = Mathf.SmoothDampAngle(yaw, dif.x,ref yawVelocity, 0.3f);
        RotationObject.rotation = Quaternion.Euler(0, yaw, 0);
        // The pivot only tilts, with its yaw held at 155, while RotationObject carries the turning
        // yaw.
        pivot.rotation = Quaternion.Euler(pitch, 155, 0);
    }
    #endregion
    /// <summary>
    /// These velocity fields are the running state SmoothDamp needs between frames; each eased
    /// value owns one.
    /// </summary>
    float orthoVelocity;
    float fovVelocity;
    float pitch;
    float yaw;
    float pitchVelocity;
    float yawVelocity;

    Vector3 p;

    float camRotVelocityX;
    float camRotVelocityY;
    float camRotVelocityZ;

    Vector3 focusVelocity;
}
