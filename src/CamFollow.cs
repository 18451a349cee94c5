/*
 * Drives a vehicle-following camera in Unity. This component's transform is a child of a pivot
 * transform, which is cached as its parent in OnEnable. Each LateUpdate either smooth-damps the
 * pivot toward a point above the car, with a velocity lead and steering-based rotation, or in the
 * hood view puts this transform on a HoodCam child of the car. StartFollow must run before
 * ChangeView or LateUpdate, because they read car, vehicle and r. Slow motion (ChangeSlomoState,
 * GoToSlomo, SlomoEffect) shares isBusy, speed, camOffsetDistance, toOrtho and fov with
 * LateUpdate, while the O key switches to a frozen-time orbit mode that OrbitCamChanger animates
 * in and out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EZCameraShake;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
public class CamFollow : MonoBehaviour
{
	public CameraType CamType;
 	public Transform HoodCamPosition;
  /// <summary>
  /// True while GoToSlomo's slow-motion loop runs. LateUpdate then stops writing speed-based zoom
  /// targets, and ChangeSlomoState starts no second GoToSlomo.
  /// </summary>
  private bool isBusy;
	/// <summary>
	/// The slow-motion loops keep running while this is true. SlomoEffect and SlomoEffect2 clear it
	/// themselves when they finish.
	/// </summary>
	private bool inSlomoZone;
	// Camera target car.
	Transform car;

	// Camera component.
	public Camera cam;

	// Camera moving speed.
	public float speed = 0.5f;

	// Rotating camera zoom using camera FOV?
	public bool zoom;

	// When camera zooming, speed parameter.
	public float camZoomSpeed = 0.5f;
	/// <summary>
	/// When true, LateUpdate leads the follow target along the rigidbody's horizontal velocity.
	/// </summary>
	public bool previz;

	// Following offset distance.
	public float camOffsetDistance = 0.4f;

	// Sphere rotation/moving speed of camera.
	public float rotationSpeed = 3f;

	// Minimum and maximum field of view, clamp parameters.
	public Vector2 MinMaxFOV = new Vector2(15f, 12.5f);

	// Target orthographic size and FOV.
	float toOrtho = 7f;
	/// <summary>
	/// Target FOV that LateUpdate damps cam.fieldOfView toward. GoToSlomo pins it while slow motion
	/// runs.
	/// </summary>
	float fov = 15f;

	//  A reference for the velocity of the followed vehicle, just for computing smooth y rotation angle of the camera.
	RCC_CarControllerV3 vehicle;

	/// <summary>
	/// Adds half the front-left wheel's steer angle to the camera yaw. In the hood view it also
	/// adds the pitch and roll tilt.
	/// </summary>
	[SerializeField]public bool previzRotation;
	/// <summary>
	/// Pivot axes that LateUpdate rotates in the follow views. They are set through SetupRotation.
	/// </summary>
	public bool x, y, z;

	// Last updated rotation time.
	float LastUpdateCamRotation = -1.1f;
	/// <summary>
	/// x is the orthographic size at standstill and y the size at 10 units/s and above, the same
	/// pattern as the lerp used for FOV.
	/// </summary>
	public Vector2 MinMaxOrtho;
	Rigidbody r;
	Transform myTransform;
	Transform pivotTransform;
	/// <summary>
	/// Image that SlomoEffect fades. ChangeSlomoState replaces it on every call that turns slow
	/// motion on.
	/// </summary>
	Image fade;
	/// <summary>
	/// Finds the object tagged "Light" and turns its shadows hard or off. The shadow distance is
	/// set by view whatever use is: 50 for Classic and Hood, 150 for Reportage and Retro.
	/// </summary>
	public void ChangeShadows(bool use)
	{
		GameObject.FindGameObjectWithTag("Light").GetComponent<Light>().shadows = use ? LightShadows.Hard : LightShadows.None;
		switch(CamType)
		{
			case CameraType.Classic:
			QualitySettings.shadowDistance = 50;
			break;
			case CameraType.Hood:
			QualitySettings.shadowDistance = 50;
			break;
			case CameraType.Reportage:
			QualitySettings.shadowDistance = 150;
			break;
			case CameraType.Retro:
			QualitySettings.shadowDistance = 150;
			break;
		}
	}
  /// <summary>
  /// Time.time of the last accepted shake. Shake ignores calls made within 1 second of it.
  /// </summary>
  float lastShake;
  CameraShaker shaker;

	public enum CameraType
	{
		Classic,Hood,Reportage,Retro
	}
	/// <summary>
	/// With overrite true, the stored CamType is applied again and type is ignored. Flares,
	/// rotation axes from the settings, the FOV damping reset and shadows come before the per-view
	/// setup. The per-view setup reads car and pivotTransform, so StartFollow and OnEnable must
	/// already have run.
	/// </summary>
	public void ChangeView(CameraType type, bool overrite = false)
	{
		if(!overrite)
			CamType = type;
		else
			type = CamType;
		var gameSettings = RCC_Settings.Instance;
		// Passes the view's enum index to SetupFlares on vehicle.cgm.lm.
		vehicle.cgm.lm.SetupFlares((int)CamType);
		SetupRotation(gameSettings.GameSettings.CamRotationX,gameSettings.GameSettings.CamRotationY,gameSettings.GameSettings.CamRotationZ);
		// Clears FOV damping momentum so the new view's FOV does not overshoot from the old view's
		// motion.
		fovVelocity = 0;
		ChangeShadows(gameSettings.GameSettings.Shadows);
		switch(type)
		{
			case CameraType.Classic:
				// Places the pivot 2 units above the car and reattaches this transform to it, so
				// the local offsets below are relative to the car.
				pivotTransform.position = new Vector3(car.position.x, car.position.y + 2, car.position.z);
				transform.parent = pivotTransform;
				cam.orthographic = false;
				cam.allowMSAA = true;
				cam.GetComponent<Colorful.Pixelate>().enabled = false;
				rotationSpeed = 0.375f;
				camOffsetDistance = 0.3f;
				MinMaxFOV.x = 55f;
				MinMaxFOV.y = 25f;
				cam.fieldOfView = 25f;
				toOrtho = 25f;
				cam.nearClipPlane = 1f;
				camZoomSpeed = 2f;
				pivotTransform.rotation = Quaternion.Euler(0f, car.transform.rotation.eulerAngles.y, 0f);
				transform.localPosition = new Vector3(0f, 3f, -15.5f);
				transform.localRotation = Quaternion.Euler(10f, 0f, 0f);
				previzRotation = gameSettings.GameSettings.CamRotationY;
				// This replaces the value set above: 0.375 when steering yaw is on, otherwise
				// 0.25.
				rotationSpeed = previzRotation ? 0.375f : 0.25f;
				// Classic always follows yaw. Its pitch and roll tilt follow the same settings
				// flag as previzRotation, replacing the axes set at the top.
				SetupRotation(previzRotation ,true,previzRotation );
				newRotation = new Vector3(0f,car.transform.rotation.eulerAngles.y ,0f);
				y = true;
			break;
			case CameraType.Hood:
			cam.orthographic = false;
			camZoomSpeed = 1f;
			// The hood anchor comes from the car's HoodCam child. This transform is unparented and
			// snapped onto it, and LateUpdate keeps it there.
			HoodCamPosition = car.GetComponentInChildren<HoodCam>().transform;
			cam.GetComponent<Colorful.Pixelate>().enabled = false;
			cam.allowMSAA = true;
			// At rest LateUpdate uses FOV 60 and at 10 units/s or faster 65.
			MinMaxFOV.x = 65f;
			MinMaxFOV.y = 60f;
			transform.parent = null;
			rotationSpeed = 0.1f;
			cam.nearClipPlane = 0.1f;
			newRotation = HoodCamPosition.rotation.eulerAngles;
			targetPosition = HoodCamPosition.position;
			previzRotation = gameSettings.GameSettings.CamRotationY;
			cam.fieldOfView = 60;
			transform.position =targetPosition;
			transform.rotation = HoodCamPosition.rotation;
				
			break;	
			case CameraType.Reportage:
				// A high corner offset, (50,40,-50) looking 30° down and -45° across. The narrow
				// 10–15 FOV makes a distant telephoto view, and a near clip of 15 skips anything
				// close to the lens.
				pivotTransform.position = new Vector3(car.position.x, car.position.y + 2, car.position.z);
				transform.parent = pivotTransform;
				previzRotation = true;
				camZoomSpeed = 2f;
				cam.GetComponent<Colorful.Pixelate>().enabled = false;
				cam.orthographic = false;
				cam.allowMSAA = true;
				toOrtho = 10f;
				rotationSpeed = 0.5f;
				camOffsetDistance = 0.5f;
				MinMaxFOV.x = 15f;
				MinMaxFOV.y = 10f;
				cam.fieldOfView = 10f;
				cam.nearClipPlane = 15f;
				pivotTransform.rotation = Quaternion.Euler(0f, car.transform.rotation.eulerAngles.y, 0f);
				transform.localPosition = new Vector3(50f, 40f, -50f);
				transform.localRotation = Quaternion.Euler(30f, -45f, 0f);
				newRotation = new Vector3(0f,car.transform.rotation.eulerAngles.y ,0f);
				break;
			// Same offset as Reportage, but orthographic, with MSAA off and the Pixelate effect
			// on.
			case CameraType.Retro:
				pivotTransform.position = new Vector3(car.position.x, car.position.y + 2, car.position.z);
				previzRotation = true;
				transform.parent = pivotTransform;
				camZoomSpeed = 2f;
				cam.orthographic = true;
				cam.allowMSAA = false;
				cam.GetComponent<Colorful.Pixelate>().enabled = true;
				rotationSpeed = 0.5f;
				camOffsetDistance = 0.5f;
				cam.nearClipPlane = 15f;
				pivotTransform.rotation = Quaternion.Euler(0f, car.transform.rotation.eulerAngles.y, 0f);
				transform.localPosition = new Vector3(50f, 40f, -50f);
				transform.localRotation = Quaternion.Euler(30f, -45f, 0f);
				newRotation = new Vector3(0f,car.transform.rotation.eulerAngles.y ,0f);
				break;
		}
	}


	/// <summary>
	/// Runs next to GoToSlomo on unscaled time, because the time scale is lowered. The first phase
	/// lasts at most 2 real seconds while the car stays in the zone above speed 30. Lerping by
	/// unscaledDeltaTime closes about 1.7% of the gap per frame at 60 fps.
	/// </summary>
	IEnumerator SlomoEffect()
	{
		fade.enabled = true;
		float tempCamSpeed = speed;
		// Stored values are restored exactly at the end, so the eased values never drift.
		float tempOffset = camOffsetDistance;
		RCC_CarControllerV3 vehicle = car.GetComponent<RCC_CarControllerV3>();
		float maxSlomoTime = 2f;
		while(inSlomoZone && vehicle.speed > 30f && maxSlomoTime > 0f)
		{
			maxSlomoTime -= Time.unscaledDeltaTime;
			// Easing the lead offset toward 0 stops the camera from running ahead. A lower speed,
			// the SmoothDamp time, makes the pivot follow more tightly.
			camOffsetDistance = Mathf.Lerp(camOffsetDistance, 0f, Time.unscaledDeltaTime );
			speed = Mathf.Lerp(speed, tempCamSpeed * 0.65f, Time.unscaledDeltaTime);
			fade.color = Color.Lerp(fade.color, new Color(1,1,1, 0.75f), Time.unscaledDeltaTime * 2f);
			yield return null;
		}
		// Second phase: 0.5 real seconds of easing back toward the stored offset, speed and a
		// clear fade.
		float timer = 0.5f;
		while(timer > 0f)
		{
			camOffsetDistance = Mathf.Lerp(camOffsetDistance, tempOffset, Time.unscaledDeltaTime * 4f);
			speed = Mathf.Lerp(speed, tempCamSpeed, Time.unscaledDeltaTime * 2f);
			fade.color = Color.Lerp(fade.color, new Color(1,1,1, 0), Time.unscaledDeltaTime * 2.5f);
			timer -= Time.unscaledDeltaTime;
			yield return null;
		}
		
		// Clearing the flag also ends GoToSlomo's loop, so slow motion ends at the latest about
		// 2.5 real seconds after it starts.
		inSlomoZone = false;
		speed = tempCamSpeed;
		camOffsetDistance = tempOffset;
		fade.color = new Color(1,1,1,0f);
		fade.enabled = false;
		isBusy = false;
	}

	/// <summary>
	/// Finds its own fade image by the "SlomoFade" tag. It fades to near-opaque white while raising
	/// speed toward 1.5 times, waits while in the zone above speed 35, then fades out and sets
	/// speed to 5.
	/// </summary>
	IEnumerator SlomoEffect2()
	{

		Image fade = GameObject.FindGameObjectWithTag("SlomoFade").GetComponent<Image>();
		fade.enabled = true;
		Color tempColor = new Color(1,1,1,0);
		float tempCamSpeed = speed;
		// Lerping toward white only approaches alpha 1, so the loop ends at 0.975 rather than at
		// full opacity.
		while(fade.color.a < 0.975f)
		{
			speed = Mathf.Lerp(speed, tempCamSpeed * 1.5f, Time.unscaledDeltaTime);
			fade.color = Color.Lerp(fade.color, Color.white, Time.unscaledDeltaTime * 3f);
			yield return null;
		}
		RCC_CarControllerV3 vehicle = car.GetComponent<RCC_CarControllerV3>();
		while(inSlomoZone && vehicle.speed > 35f)
			yield return null;
		print(vehicle.speed);
		inSlomoZone = false;
		while(fade.color.a > 0.05f)
		{
			speed = Mathf.Lerp(speed, tempCamSpeed, Time.unscaledDeltaTime);
			fade.color = Color.Lerp(fade.color, tempColor, Time.unscaledDeltaTime * 3f);
			yield return null;
		}
		speed = 5f;
		fade.color = tempColor;
		fade.enabled = false;
	
	}

	/// <summary>
	/// Lowers the time scale toward 0.25 while in the zone and not paused, then smooths it back
	/// toward 1.
	/// </summary>
	IEnumerator GoToSlomo()
	{
		isBusy = true;
		// Current zoom values, restored as the zoom targets when slow motion ends.
		float tempOrtho = cam.orthographicSize;
		float tempfov = cam.fieldOfView;
		float timeScaleVelocity = 0;
		// Halved here, halved again on exit, then multiplied by 4 at the end, which restores it.
		// For example 2 becomes 1, then 0.5, then 2.
		camZoomSpeed /= 2;
		StartCoroutine(SlomoEffect());
		// While slow motion runs, toOrtho and fov are pinned to the tightest zoom; the isBusy check
		// in LateUpdate stops speed from overwriting them.
		while(inSlomoZone && !GameManager.Access.Pause)
		{
			Time.timeScale = Mathf.SmoothDamp(Time.timeScale, 0.25f, ref timeScaleVelocity, 0.5f);
			toOrtho = MinMaxOrtho.x;
			fov = MinMaxFOV.y;
			yield return null;
		}
		float time = 0.5f;
		toOrtho = tempOrtho;
		fov = tempfov;
		camZoomSpeed /= 2;
		timeScaleVelocity = 0;
		isBusy = false;
		while(time > 0 && !GameManager.Access.Pause)
		{
			// Uses unscaled time, since deltaTime shrinks with the reduced time scale.
			Time.timeScale = Mathf.SmoothDamp(Time.timeScale, 1, ref timeScaleVelocity, 0.5f, Mathf.Infinity, Time.unscaledDeltaTime);
			// Counts scaled time, so at a time scale of 0.5 this 0.5 s budget takes about one real
			// second.
			time -= Time.deltaTime;
			yield return null;
		}
		camZoomSpeed *= 4;
		// When paused, the time scale is left as the pause set it.
		if(!GameManager.Access.Pause)
			Time.timeScale = 1f;
	}
	/// <summary>
	/// Turning on starts GoToSlomo only if none is running. A repeated call while busy just keeps
	/// the flag set, which extends the running loops. Turning off lets them wind down.
	/// </summary>
	public void ChangeSlomoState(bool on, Image fadeim = null)
	{
		if(on)
		{
			fade = fadeim;
			inSlomoZone = true;
			if(!isBusy)
				StartCoroutine(GoToSlomo());
		}
		else
		{
			inSlomoZone = false;
		}
		
	}
	/// <summary>
	/// With all three axes off, LateUpdate no longer rotates the pivot, so it is reset to identity
	/// rather than left at its last angle.
	/// </summary>
	public void SetupRotation(bool _x,bool _y, bool _z)
	{
		x = _x;
		y = _y;
		z = _z;
		if(!_x && !_y && !_z)
			pivotTransform.rotation = Quaternion.identity;
	}
	/// <summary>
	/// Rate-limited by scaled Time.time. Magnitudes below 20 use influence 0.2 and larger ones 0.4.
	/// </summary>
	public void Shake(float magnitude)
	{
		if(Time.time - lastShake > 1f)
		{
			float shakeVal = magnitude < 20f ? 0.2f : 0.4f;
			// In the hood view the influence is a third, e.g. 0.2 becomes about 0.067.
			Vector3 influence = new Vector3(CamType != CameraType.Hood ? shakeVal : shakeVal / 3,  CamType != CameraType.Hood ? shakeVal : shakeVal / 3, CamType != CameraType.Hood ? shakeVal : shakeVal / 3);
			shaker.DefaultPosInfluence = influence;
			shaker.DefaultRotInfluence =influence;
			shaker.ShakeOnce(magnitude, 4.5f, 0.1f, 1f);
			lastShake = Time.time;
		}
	}
	/// <summary>
	/// The parent at enable time is cached as the pivot. When the hood view unparents this
	/// transform, the other views can still reattach to it.
	/// </summary>
	void OnEnable()
	{
		print("Cam enabled");
		myTransform = transform;
		shaker = cam.GetComponent<CameraShaker>();
		pivotTransform = transform.parent;

	}
	/// <summary>
	/// Casts 100 units straight down from the camera. It returns the distance to the hit object's
	/// transform position, not to the contact point, and 100 on a miss.
	/// </summary>
	float CheckGroundDistance()
	{
		Debug.DrawLine(cam.transform.position, cam.transform.position - new Vector3(0,100f,0));
		RaycastHit hit;

		if (Physics.Linecast(cam.transform.position, cam.transform.position - new Vector3(0,100f,0), out hit))
		{
			return Vector3.Distance(cam.transform.position, hit.transform.position);
		}
		else return 100f;
	}
	public LayerMask layerToAwoid;
	/// <summary>
	/// True when a collider on layerToAwoid lies within 0.1 units below the camera, ignoring
	/// triggers.
	/// </summary>
	bool CheckGround()
	{
		if (Physics.Linecast(cam.transform.position, cam.transform.position - new Vector3(0,0.1f,0), layerToAwoid, QueryTriggerInteraction.Ignore))
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Snapshot of the camera's world pose, FOV, near clip and global shadow distance. SetupCam
	/// writes it back, which is how leaving orbit restores the pre-orbit view.
	/// </summary>
	struct OrbitCamSettings
	{
		public Quaternion rot;
		public Vector3 pos;
		public float fov, nearClipPlane, shadowDistance;
		
		public OrbitCamSettings(Camera cam)
		{
			rot = cam.transform.rotation;
			pos = cam.transform.position;
			fov = cam.fieldOfView;
			nearClipPlane = cam.nearClipPlane;
			shadowDistance = QualitySettings.shadowDistance;
		}
		public void SetupCam(Camera cam)
		{
			cam.fieldOfView = fov;
			cam.nearClipPlane = nearClipPlane;
			cam.transform.position = pos;
			cam.transform.rotation = rot;
			QualitySettings.shadowDistance = shadowDistance;
		}
	}
	OrbitCamSettings camset;
    /// <summary>
    /// Damping velocities used only by OrbitCamChanger.
    /// </summary>
    Vector3 refV, refR;
    float refF, refN;
    public bool isOrbit;
    bool orbitChanging;
    /// <summary>
    /// Freezes time and zeroes motion blur, snapshots the camera, and parents it under the
    /// vehicle's COM. It then animates to a pose looking at the COM; in the hood view that pose is
    /// moved to a world offset of (-5,5,5).
    /// </summary>
    public void GoOrgit()
    {
		MotionBlur blur;

		cam.GetComponent<PostProcessVolume>().profile.TryGetSettings<MotionBlur>(out blur);
		blur.shutterAngle.value = 0;
        // At time scale 0, LateUpdate's follow branch returns early, while the unscaled transition
        // and orbit input still run.
        Time.timeScale = 0f;
        camset = new OrbitCamSettings(cam);
        orbitPivot = vehicle.COM;
        // Holds yaw in x and pitch in y, the reverse of Euler order. The orbit input edits these
        // as target angles.
        dif = new Vector3( orbitPivot.eulerAngles.y, orbitPivot.eulerAngles.x, orbitPivot.eulerAngles.z);
        orbitYaw = dif.x;
        orbitPitch = dif.y;
        deltaY = dif.y;
        toFOV = cam.fieldOfView;
        cam.transform.parent = orbitPivot;
        Vector3 pos;
        if(CamType == CameraType.Hood)
            pos = orbitPivot.position + new Vector3(-5f, 5f, 5f);
        else
            pos = cam.transform.position;
        StartCoroutine(OrbitCamChanger(new OrbitCamSettings ()
        {
            rot = Quaternion.LookRotation(orbitPivot.position - pos),
                pos = pos,
                fov = Mathf.Clamp(cam.fieldOfView, 10f, 120f),
                nearClipPlane = 0.1f,
                shadowDistance = QualitySettings.shadowDistance
        }, true));
        
    }

    public void GoBackFromOrbit()
    {
        // LateUpdate leaves orbit input at once. Following resumes only when OrbitCamChanger
        // restores the time scale.
        isOrbit = false;
        cam.transform.parent = transform;
        StartCoroutine(OrbitCamChanger(camset, false));
    }
    IEnumerator OrbitCamChanger(OrbitCamSettings set, bool enter)
    {
        // The move lasts 1 real second; the snapshot is then applied exactly, which also covers
        // any smoothing that has not settled. The orbit key waits until it ends.
        orbitChanging = true;
        float time = 1f;
        while(time > 0f)
        {

            QualitySettings.shadowDistance = Mathf.Lerp(QualitySettings.shadowDistance, set.shadowDistance, Time.unscaledDeltaTime * 5f);
            cam.transform.position = Vector3.SmoothDamp(cam.transform.position, set.pos, ref refV, 0.25f, Mathf.Infinity, Time.unscaledDeltaTime);
            cam.fieldOfView = Mathf.SmoothDamp(cam.fieldOfView, set.fov, ref refF, 0.25f, Mathf.Infinity, Time.unscaledDeltaTime);
            cam.nearClipPlane = Mathf.SmoothDamp(cam.nearClipPlane, set.nearClipPlane, ref refN, 0.25f, Mathf.Infinity, Time.unscaledDeltaTime);
            // Each axis is damped with SmoothDampAngle so rotations across 0/360 take the short
            // way.
            cam.transform.rotation = 
                Quaternion.Euler(Mathf.SmoothDampAngle(cam.transform.eulerAngles.x, set.rot.eulerAngles.x, ref refx3, 0.25f, Mathf.Infinity, Time.unscaledDeltaTime), 
                Mathf.SmoothDampAngle(cam.transform.eulerAngles.y, set.rot.eulerAngles.y, ref refy3, 0.25f, Mathf.Infinity, Time.unscaledDeltaTime), 
                Mathf.SmoothDampAngle(cam.transform.eulerAngles.z, set.rot.eulerAngles.z, ref refz3, 0.25f, Mathf.Infinity, Time.unscaledDeltaTime));
            
            time -= Time.unscaledDeltaTime;
            yield return new WaitForEndOfFrame();
        }
        set.SetupCam(cam);
        orbitChanging = false;
        
        if(!enter)
        {
            // GoOrgit froze the game; leaving orbit lets it run again unless it is paused.
            if(!GameManager.Access.Pause)
                Time.timeScale = 1f;
            // Orbit input rotated the COM, so its rotation is reset on exit.
            orbitPivot.rotation = Quaternion.identity;
			MotionBlur blur;

			cam.GetComponent<PostProcessVolume>().profile.TryGetSettings<MotionBlur>(out blur);
			blur.shutterAngle.value = 270;

        }
        else
            isOrbit = true;
    }
    public void StartFollow(GameObject _vehicle, bool smooth = false)
    {
        // depthTextureMode is set to Depth.
        cam.depthTextureMode = DepthTextureMode.Depth;
        car = _vehicle.transform;
        // Reaching the target vehicle.
        vehicle = _vehicle.GetComponent<RCC_CarControllerV3>();

        // RCC main rigidbody.
        r = vehicle.rigid;

        // Directly setting initial position of the camera.
        if(!smooth)
            pivotTransform.position = new Vector3(car.position.x, car.position.y + 2, car.position.z);

    }
    // Setting FOV.
    public void SetFOV(float newFOV)
    {
        // Target FOV for orbit mode only. The orbit branch clamps it to 10–120.
        toFOV = newFOV;
    }
    // Target position, hidden in the inspector.
    Vector3 targetPosition;
	Vector3 pivotVelocity;
    // Target rotation, hidden in the inspector.
    Vector3 newRotation;
    /// <summary>
    /// Damping velocities: set 1 for pivot rotation, set 2 for hood rotation, set 3 for the orbit
    /// transition.
    /// </summary>
    private float refx1, refy1, refz1, refx2, refy2, refz2, refx3, refy3, refz3;
    // Zoom damping velocities.
    float orthoVelocity, fovVelocity;
    private float _x, _y, _z, refo, refo2;
    public float previzvalueX, previzvalueZ;
    float deltaMagnitudeDiff;
    /// <summary>
    /// orbitYaw and orbitPitch are the smoothed angles that chase dif.
    /// </summary>
    private float refFov, orbitYaw, orbitPitch, orbitPitchVelocity, orbitYawVelocity;
    float toFOV;
    Transform orbitPivot;
    Vector3 mPos;
    Vector3 dif;
    Vector3 refZoom;
    [HideInInspector]public bool changingFOV;
    float deltaY;
    /// <summary>
    /// Runs after the car has moved this frame. The O key toggles orbit mode but is ignored during
    /// a transition.
    /// </summary>
    void LateUpdate()
    {
        if(Input.GetKeyDown(KeyCode.O) && !orbitChanging)
        {
            if(!isOrbit)
                GoOrgit();
            else
                GoBackFromOrbit();
        }
        if(!isOrbit)
        {
            
            // Nothing to follow, or time frozen by orbit or pause.
            if(car == null || Mathf.Approximately(Time.timeScale, 0f)) return;
            if(CamType == CameraType.Hood)
            {
                newRotation = HoodCamPosition.rotation.eulerAngles;
                targetPosition = HoodCamPosition.position;
                
                
                // Pitch and roll tilt by -3 times the steer ratio, and yaw adds half the steer
                // angle. For example, steering 20 of 40 gives -1.5° tilt and +10° yaw. The
                // position is snapped, but the rotation is damped by rotationSpeed.
                transform.rotation = Quaternion.Euler(Mathf.SmoothDampAngle(transform.rotation.eulerAngles.x,newRotation.x + (previzRotation ? -3f * Mathf.Abs(vehicle.FrontLeftWheelCollider.steerAngle / vehicle.orgSteerAngle) : 0f), ref refx2, rotationSpeed), Mathf.SmoothDampAngle(transform.rotation.eulerAngles.y,newRotation.y+ (previzRotation ? vehicle.FrontLeftWheelCollider.steerAngle / 2f : 0f), ref refy2, rotationSpeed),Mathf.SmoothDampAngle(transform.rotation.eulerAngles.z,newRotation.z + (previzRotation ? -3f * Mathf.Abs(vehicle.FrontLeftWheelCollider.steerAngle / vehicle.orgSteerAngle) : 0f), ref refz2, rotationSpeed));
                transform.position = targetPosition;
                // Lerp clamps t, so the FOV reaches MinMaxFOV.x at 10 units/s. With 60 and 65, a
                // speed of 5 gives 62.5.
                fov = Mathf.Lerp(MinMaxFOV.y, MinMaxFOV.x, r.velocity.magnitude * 0.1f);
                cam.fieldOfView = Mathf.SmoothDamp(cam.fieldOfView, fov, ref fovVelocity, camZoomSpeed);
            }
            else
            {
                targetPosition = new Vector3(car.position.x, car.position.y + 2, car.position.z);
            
                if (zoom)
                {
                    if(!isBusy)
                    {
                        toOrtho = Mathf.Lerp(MinMaxOrtho.x, MinMaxOrtho.y, r.velocity.magnitude * 0.1f);
                        // Classic example: MinMaxFOV (55,25) at 5 units/s gives t=0.5 and fov 40.
                        fov = Mathf.Lerp(MinMaxFOV.y, MinMaxFOV.x, r.velocity.magnitude * 0.1f);
                    }
                    if(cam.orthographic)
                        cam.orthographicSize = Mathf.SmoothDamp(cam.orthographicSize, toOrtho, ref orthoVelocity, camZoomSpeed);
                    else
                        cam.fieldOfView = Mathf.SmoothDamp(cam.fieldOfView, fov, ref fovVelocity, camZoomSpeed);
                }
                
                
                // Setting camera.
                if (previz)
                {
                    // Lead offset, e.g. x velocity 30 with offset 0.3 gives 9.
                    previzvalueX = r.velocity.x * camOffsetDistance;
                    previzvalueZ = r.velocity.z * camOffsetDistance;
                    // Capped at 20 with its sign kept, so -100 × 0.3 = -30 becomes -20.
                    previzvalueX = Mathf.Abs(previzvalueX) > 20 ? 20 * (previzvalueX > 0 ? 1 : -1) : previzvalueX;
                    previzvalueZ = Mathf.Abs(previzvalueZ) > 20 ? 20 * (previzvalueZ > 0 ? 1 : -1) : previzvalueZ;
                    targetPosition += new Vector3(previzvalueX, 0f, previzvalueZ);
                }


                // Applying rotation.
                if (x || y || z)
                {
                    // Disabled axes damp back toward 0.
                    _x = _y = _z = 0;
                    if (x)
                        _x = -3f * Mathf.Abs(vehicle.FrontLeftWheelCollider.steerAngle / vehicle.orgSteerAngle);
                    if (y)
                        _y = car.rotation.eulerAngles.y + (previzRotation ? vehicle.FrontLeftWheelCollider.steerAngle / 2f : 0f);
                    if (z)
                        _z = -3f * Mathf.Abs(vehicle.FrontLeftWheelCollider.steerAngle / vehicle.orgSteerAngle);

                    newRotation = new Vector3(_x, _y, _z);
                    pivotTransform.rotation = Quaternion.Euler(Mathf.SmoothDampAngle(pivotTransform.rotation.eulerAngles.x, newRotation.x, ref refx1, rotationSpeed), Mathf.SmoothDampAngle(pivotTransform.rotation.eulerAngles.y, newRotation.y, ref refy1, rotationSpeed), Mathf.SmoothDampAngle(pivotTransform.rotation.eulerAngles.z, newRotation.z, ref refz1, rotationSpeed));
                }

                // Lerping position of the camera.
                pivotTransform.position = Vector3.SmoothDamp(pivotTransform.position, targetPosition, ref pivotVelocity, speed);
            }
            
        }
        else
        {
            
            
            
            // Mouse drag in orbit mode. Every 72.5 px of horizontal drag turns the target yaw by
            // 10°.
            if(Input.GetMouseButtonDown(0) && !changingFOV)
                mPos = Input.mousePosition;
            if(Input.GetMouseButton(0) && !changingFOV && !zooming)
            {
                dif = new Vector3(dif.x - (Input.mousePosition.x - mPos.x) / 7.25f, dif.y + (mPos.y - Input.mousePosition.y ) / 7.25f, dif.z );
                mPos = Input.mousePosition;
            }
            deltaMagnitudeDiff = 0f;
            // Reset after the drag check, so that check sees the previous frame's pinch state.
            zooming = false;
            if(Input.touchCount == 2)
            {
                // Pinching together gives a positive diff and moves the camera back. Spreading
                // gives a negative diff and moves it in, limited to 25 per frame.
                zooming = true;
                // Store both touches.
			    Touch touchZero = Input.GetTouch (0);
			    Touch touchOne = Input.GetTouch (1);

			    // Find the position in the previous frame of each touch.
			    Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			    Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

			    // Find the magnitude of the vector (the distance) between the touches in each frame.
			    
                deltaMagnitudeDiff = (touchZeroPrevPos - touchOnePrevPos).magnitude -
				    (touchZero.position - touchOne.position).magnitude;

                deltaMagnitudeDiff *= 0.75f;
                deltaMagnitudeDiff = Mathf.Clamp(deltaMagnitudeDiff, -25f, 25f);
            }
            else
                deltaMagnitudeDiff += Input.GetAxisRaw("Scroll") * 100f * Time.unscaledDeltaTime;
            float distanceNow = Vector3.Distance(cam.transform.position, orbitPivot.position);
            // Shadow distance eases toward twice the camera's distance from the pivot.
            QualitySettings.shadowDistance = Mathf.Lerp(QualitySettings.shadowDistance, distanceNow * 2f, Time.unscaledDeltaTime * 5f);
            if(deltaMagnitudeDiff >= 0f && distanceNow > 40f)
                deltaMagnitudeDiff = Mathf.Lerp(deltaMagnitudeDiff, 40f-distanceNow, 36f / distanceNow);
            if(deltaMagnitudeDiff <= 0f && distanceNow < 5f)
                {
                    // Inside 5 units the camera is pushed out. At distance 4, t=1 gives diff 2.
                    deltaMagnitudeDiff = Mathf.Lerp(deltaMagnitudeDiff, (5f-distanceNow) * 2f, 4f / distanceNow);
                }
			cam.transform.LookAt(orbitPivot.transform); 
            // Moves along the view axis by the diff, so positive values back away from the pivot.
            cam.transform.position = Vector3.SmoothDamp(cam.transform.position, cam.transform.position - cam.transform.forward * deltaMagnitudeDiff , ref refZoom, 0.5f, Mathf.Infinity ,Time.unscaledDeltaTime);
                
			cam.fieldOfView = Mathf.Clamp( Mathf.SmoothDamp(cam.fieldOfView, toFOV, ref refFov, 0.25f, Mathf.Infinity, Time.unscaledDeltaTime), 10f, 120f);
            // Pitch target has only an upper cap, 55°.
            if(dif.y > 55f)
            {
                dif.y = 55f;
            }
            orbitPitch = Mathf.SmoothDampAngle(orbitPitch, dif.y, ref orbitPitchVelocity, 0.3f, Mathf.Infinity, Time.unscaledDeltaTime);
            orbitYaw = Mathf.SmoothDampAngle(orbitYaw, dif.x, ref orbitYawVelocity, 0.3f, Mathf.Infinity, Time.unscaledDeltaTime);
            // Rotating the COM pivot carries the child camera around the car, and the pivot keeps
            // its roll.
            orbitPivot.rotation = Quaternion.Euler(orbitPitch,orbitYaw,orbitPivot.eulerAngles.z);
        }
    }
    /// <summary>
    /// True in frames with two touches. It blocks mouse-drag rotation during pinch zoom.
    /// </summary>
    bool zooming;
    Vector3 refcam;
    float cx, cy, cz;
}
