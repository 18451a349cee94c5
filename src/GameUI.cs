/*
 * Runs the race HUD and the screens after the finish: health bar, trick and foul pop-ups, road
 * warnings, start lights, results board, prize reveal, GIF replay viewing and sharing, pause, and
 * leaving the scene. Most work happens in coroutines started from small public entry points.
 * Shared timestamps let repeated calls keep an open notification alive instead of reopening it.
 * ShowFinishUI starts GifShower and ShowPrizes; ShowPrizes awards money and XP, saves the player
 * and only then reveals the Restart and Back buttons. Restart and BackToGarage only set
 * restartScene and play the Fade tween; FadeAction may save a ghost, show a fullscreen ad, and
 * then load either the current scene or Garage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ANMiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;
using TelnetroGame;
using TelnetroGame.BasicCalalogue.NativeSharingUtility;
using MNPlugin;
using SA.GIF;
using SmartLocalization;
using UI;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameUI : MonoBehaviour {
	public CustomController controller;
	[HideInInspector]
	public List<GifZone> replayZones;
	/// <summary>
	/// One row of the results board. The result string is displayed as given, except that "999" is
	/// drawn as dashes.
	/// </summary>
	public class ResultInfoPanel {
		public enum ResultIconType { Time, DriftPoints, GymkhanaPoints }
		
		public string name; 
		public ResultIconType icon; 
		public string result; 
		public bool isWinner; 
		public bool isPlayer;
		public ResultInfoPanel(string _name, string _result, bool _isWinner = false, bool _isPlayer = false, ResultIconType _icon = ResultIconType.Time)
		{
			name = _name;
			icon = _icon;
			result = _result;
			isWinner = _isWinner;
			isPlayer = _isPlayer;
		}
	}

	[HideInInspector]
	public LevelManager lm; 
	public GameObject SmallGif;
	public Sprite BrakeIcon;
	public Sprite HandBrakeIcon;

	public Slider Difficult;
	public Slider FOV;

	public Settings settings;

	public Image resultIcon;
	public Image SlomoFade;
	public Sprite[] resultIcons;

	public RPM rpmPanel;

	public GameObject BetUI;
	public Text TotalXP, TotalMoney;

	[Space]
	public Text GameResultText;

	[Space]
	public EasyTween Signals, TrickNotif, FoulNotif, Finish, Result, PauseButton,Fade, Instructor, RestartButton, BackToGarageButton, DoubleMoneyButton,
	GIF,EnableAds;

	[Space]
	public GameObject[] ResultInfo;

	[Space]
	public GameObject PrizePrefab;
	
	public RectTransform PrizePosition;

	[Space]
	public Sprite Winner, DoubleMoney, XPBooster150, XPBooster200,XPBosster250,Drift,TimeIcon;

	public GameObject []Controls;
	public Sprite []InstructorSprites;
	bool TrickUpdating;


	[HideInInspector]
	public Text TrickPointsText, FoulPointsText;
	public Image HealthImage; 
	/// <summary>
	/// vehicleHealth is expected in 0..100, the range the health bar offsets are computed for.
	/// lastWarningWasShown starts at -1 so the first DisableInstructor check passes.
	/// </summary>
	float vehicleHealth, lastWarningWasShown = -1, lastTrickTime, lastTrickPoints, currentTrickPoints;

	bool 				FoulShowing;
	string 				currentFoulPoints;
	float   			lastFoulTime;
	string 				socialName = "", shareLink = "";
	ResultInfoPanel[] 	results;
	bool 				WasDoubled;

	[HideInInspector]
	public Image InstructorImage;
	public Color green;

	[HideInInspector]
	public Image[]GreenLights;

	bool doHaveNetConnection, saveGhost;

	Camera lastReplayCam;

	/// <summary>
	/// Index into replayZones of the zone whose cameras are currently playing; it wraps in both
	/// directions.
	/// </summary>
	int currentZoneId = 0; 

	public List<Recorder> gifRecorders = new List<Recorder>(); 
	public Recorder gifRecorder;
	public GIFPlayer gifPlayer;
	bool restartScene;
	bool JustEnabledAds;
	public void CheckEffectsIsWorking(float timeToStart = 0)
	{
		StartCoroutine(Checking(timeToStart));
	}

	/// <summary>
	/// Waits for the end of the frame so ReadPixels captures the finished frame. If that frame
	/// looks broken, it turns off the main camera's PostProcessLayer and the effect toggles in
	/// Settings.
	/// </summary>
	public IEnumerator Checking(float time)
	{
		yield return new WaitForSecondsRealtime(time);
		yield return new WaitForEndOfFrame();
		
		Texture2D tempTexture = new Texture2D (Screen.width, Screen.height);
		
		tempTexture.ReadPixels (new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		bool IsEffectsOk = isEffectsWorking(tempTexture);
		Destroy (tempTexture);
		Camera.main.GetComponent<PostProcessLayer>().enabled = IsEffectsOk; 
		if (!IsEffectsOk)
		{
			settings.DisableEffectTogglers();
		}
		print("Effects checked");
	}
	bool isEffectsWorking(Texture2D tex)
	{
		// Counts pure black pixels, with each channel approximately 0. It returns false on the
		// 257th one, so a frame with 300 black pixels fails and one with 200 passes. A passing
		// frame is scanned pixel by pixel in full.
		int darkPixels = 0;
		for(int i = 0; i < tex.width; i++)
		{
			for(int j = 0; j < tex.height; j++)
			{
				Color pix_color = tex.GetPixel(i,j);
				if(Mathf.Approximately(pix_color.r, 0f) && Mathf.Approximately(pix_color.g, 0f) && Mathf.Approximately(pix_color.b, 0f))
				{
					darkPixels++;
					if (darkPixels > 256)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	public void SelectAnotherCarInBetMode (bool left)
	{
		lm.ChangeCamTo(left ? -1 : 1);
	}
	public void GetDamage (float newHealth)
	{
		vehicleHealth = newHealth;
	}

	void Awake()
	{
		// Scales the drag threshold with screen density relative to 160 dpi, never below 5 px: 480
		// dpi gives 15 px, and a reported dpi of 0 gives 5.
		GetComponent<UnityEngine.EventSystems.EventSystem> ().pixelDragThreshold = Mathf.Max (5, (int)(5.0f * Screen.dpi / 160.0f));
	}

	public void ToggleOverview (bool isOn)
	{
		if (isOn)
		{
			// Syncs the FOV slider with the camera before orbit mode starts, so the slider starts
			// from the current value.
			FOV.value = lm.cam.cam.fieldOfView;
			lm.cam.GoOrgit();
		}
		else 
		{
			lm.cam.GoBackFromOrbit();
		}
	}

	public void SetupResultIcon (GameSessionSettings.GameModes gm)
	{
		// Gymkhana uses the second icon; every other mode falls to the default and uses the first.
		switch(gm){
		default:
			resultIcon.sprite = resultIcons[0]; 
			break;
		case GameSessionSettings.GameModes.Gymkhana:
			resultIcon.sprite = resultIcons[1]; 
			break; 
		}
	}

	public IEnumerator HealtBarUpdater()
	{
		vehicleHealth = 100;
		HealthImage.fillAmount = 1; 
		HealthImage.rectTransform.parent.GetComponent<Image>().enabled = true;
		float tempTime = 5; 
		// Runs until health has been at or below zero for 5 s, so the bar can ease down to empty.
		while (tempTime > 0)
		{
			// Both edges shift 2.7 units right per lost health point: at 100 health the offsets
			// are 0 and 10, at 0 health they are 270 and 280. The Lerp eases the bar toward those
			// targets at about three times per second.
			HealthImage.rectTransform.offsetMin = Vector2.Lerp(HealthImage.rectTransform.offsetMin, new Vector2(-(vehicleHealth*2.7f - 270), 0), Time.deltaTime*3);
			HealthImage.rectTransform.offsetMax = Vector2.Lerp(HealthImage.rectTransform.offsetMax, new Vector2(280-vehicleHealth*2.7f, 0), Time.deltaTime*3);
			if (vehicleHealth <= 0)
			{
				tempTime -= Time.deltaTime; 
			}
			yield return null;
		}
	}

	public void ShowHealth ()
	{
		StartCoroutine(HealtBarUpdater());
	}

	/// <summary>
	/// Stays open while NewTrick keeps arriving within 1 s. When it closes, the shown amount is
	/// folded into lastTrickPoints so that the next pop-up starts from the new baseline.
	/// </summary>
	IEnumerator UpdateTrickPoints ()
	{
		TrickUpdating = true;
		TrickNotif.OpenCloseObjectAnimation();
		while ((Time.time - lastTrickTime < 1)&& lm.game)
		{
			TrickPointsText.text = "+" + Mathf.Round(currentTrickPoints);
			yield return null;
		}
		lastTrickPoints = currentTrickPoints + lastTrickPoints;
		TrickNotif.OpenCloseObjectAnimation();
		TrickUpdating = false; 
	}

	IEnumerator UpdateFoulPoints ()
	{
		FoulShowing = true;
		FoulNotif.OpenCloseObjectAnimation();

		// Closes 1 s after the latest NewFoul, or as soon as lm.game turns false. It shows
		// whatever text the last call stored.
		while (Time.time - lastFoulTime < 1 && lm.game)
		{
			FoulPointsText.text = currentFoulPoints;
			yield return null;
		}
		
		FoulNotif.OpenCloseObjectAnimation();
		FoulShowing = false;
	}
	public void NewFoul (string points)
	{
		lastFoulTime = Time.time; 
		currentFoulPoints = points;
		if (!FoulShowing && lm.game)
		{
			StartCoroutine(UpdateFoulPoints ());
		}
	}
	/// <summary>
	/// points is treated as a running total, and only the gain since the last closed pop-up is
	/// shown. Calls with 500 and then 650 within 1 s show "+650". After it closes, a call with 800
	/// shows "+150".
	/// </summary>
	public void NewTrick (CarGameManager.TrickType trick, float points)
	{
		lastTrickTime = Time.time; 
		currentTrickPoints = points - lastTrickPoints; 
		if (!TrickUpdating && lm.game)
		{
			StartCoroutine(UpdateTrickPoints ());
		}
	}

	/// <summary>
	/// Runs 2.05 s after every warning but closes only if no newer warning came within 2 s. With
	/// warnings at t=0 and t=1, the first check at 2.05 finds a gap of 1.05 and skips; the second
	/// check at 3.05 closes the panel.
	/// </summary>
	void DisableInstructor ()
	{
		if (Time.time - lastWarningWasShown > 2)
		{
			Instructor.OpenCloseObjectAnimation(); 
		}
	}

	/// <summary>
	/// The sprite is picked by the enum's numeric value, and x becomes the horizontal scale, so -1
	/// mirrors the sign. The same tween call opens and closes, so it is only made when the panel is
	/// closed.
	/// </summary>
	public void SetNewWarning (Instructor.RoadType warning, float spriteAngle, int x, int dist)
	{
		lastWarningWasShown = Time.time;
		InstructorImage.sprite = InstructorSprites[(int)warning]; 
		InstructorImage.transform.localScale = new Vector3(x, 1, 1); 
		InstructorImage.transform.rotation = Quaternion.Euler(0,0,spriteAngle);

		if (Instructor.animationParts.ObjectState == UITween.AnimationParts.State.CLOSE)
		{
			Instructor.OpenCloseObjectAnimation();
		}

		Invoke("DisableInstructor", 2.05f);
	}

	public void SetBetMoneyCount (int count)
	{
		lm.SetBetMoneyCount(count);
	}
	/// <summary>
	/// Eases toward green for 0.5 s at a rate of 6 per second, so the final colour is close to
	/// green but not forced to it.
	/// </summary>
	IEnumerator MakeGreen (Image im)
	{
		float t = 0.5f;
		while (t > 0)
		{
			im.color = Color.Lerp(im.color, Color.green, Time.deltaTime*6);
			t -= Time.deltaTime;
			yield return null;
		}
	}

	IEnumerator WaitForSignals ()
	{
		// Lights turn one every 0.5 s. With 3 lights, StartRace runs at 1.5 s and the signal panel
		// closes at 2.0 s. With no lights, the race starts at once.
		for (int i = 0; i < GreenLights.Length; i++)
		{
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(MakeGreen(GreenLights[i]));
		}
			
		lm.StartRace(); 
		yield return new WaitForSeconds(0.5f);
		Signals.OpenCloseObjectAnimation();
	}
	/// <summary>
	/// Swaps the two child controls between the left and right 960-unit halves. When on, child 0
	/// takes the right half and child 1 the left; when off, the reverse.
	/// </summary>
	public void Inverse (bool isOn, int i)
	{
		if (isOn)
		{
			Controls[i].transform.GetChild(0).GetComponent<RectTransform>().offsetMin = new Vector2(960f, 0);
			Controls[i].transform.GetChild(0).GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
			Controls[i].transform.GetChild(1).GetComponent<RectTransform>().offsetMax = new Vector2(-960f, 0);
			Controls[i].transform.GetChild(1).GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
		}
		else
		{
			Controls[i].transform.GetChild(0).GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
			Controls[i].transform.GetChild(0).GetComponent<RectTransform>().offsetMax = new Vector2(-960f, 0);
			Controls[i].transform.GetChild(1).GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
			Controls[i].transform.GetChild(1).GetComponent<RectTransform>().offsetMin = new Vector2(960f, 0);
		}
	}
	public void WaitForSignal ()
	{
		StartCoroutine(WaitForSignals());
	}
	public void ApplyControls ()
	{
		controller.ChangePositionsInGame();
		// Car systems are refreshed only if a Player-tagged object exists; its parent chain must
		// then hold an RCC_CarControllerV3.
		GameObject go = GameObject.FindGameObjectWithTag("Player"); 
		if (go != null)
		{
			go.GetComponentInParent<RCC_CarControllerV3>().SetupCarSystems();
		}
	}
	public void GIFWasOpened ()
	{
		SocialManager.Access.LogEvent("GIF Opened"); 	
	}
	public void ChangingFOV (bool on) 
	{ 
		lm.cam.changingFOV = on; 
	}

	public void SetFOV (float newFOV)
	{
		lm.cam.SetFOV (newFOV);
	}

	public void ShareFromOverview ()
	{
		StartCoroutine(ShareScreenshot());
	}

	IEnumerator ShareScreenshot()
	{
		// Hides this canvas for one rendered frame so the screenshot has no HUD, then restores it
		// before sharing.
		GetComponent<Canvas>().enabled = false;

		yield return new WaitForEndOfFrame ();

		Texture2D tempTexture = new Texture2D (Screen.width, Screen.height);

		tempTexture.ReadPixels (new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tempTexture.Apply ();
		GetComponent<Canvas>().enabled = true;
		UM_ShareUtility.ShareMedia("", "#SkidRally http://racing-studio.example/needforskid", tempTexture);
		
		Destroy (tempTexture);

	}

	/// <summary>
	/// Hides the preloader that the share methods showed and logs which network was used.
	/// </summary>
	void GIfSharePrize ()
	{
		MNP.HidePreloader();
		SocialManager.Access.LogEvent("GIF shared", 0, new Dictionary<string, object>
		{
			{ "Social", socialName }
		});
	}

	public void ShareGIFFB ()
	{
		MNP.ShowPreloader("", "Loading");
		socialName = "Facebook";
		// An unsaved recording is handed to Share directly; once saved, the file path is used.
		if (string.IsNullOrEmpty(gifRecorder.SavedFilePath))
		{
			Share.Facebook(gifRecorder, "message", delegate (SA.Common.Models.Result obj)
			{
				
							GIfSharePrize();
			});
			return;
		}
		Share.Facebook(gifRecorder.SavedFilePath, "message", delegate (SA.Common.Models.Result obj)
		{
			
					GIfSharePrize();
		});
	}
	public void ShareGIFTwitter ()
	{
		MNP.ShowPreloader("", "Loading");
		socialName = "Twitter";
		if (string.IsNullOrEmpty(gifRecorder.SavedFilePath))
		{
			Share.Twitter(gifRecorder, "message", delegate (SA.Common.Models.Result obj)
			{
				
							GIfSharePrize();
			});
			return;
		}
		Share.Twitter(gifRecorder.SavedFilePath, "message", delegate (SA.Common.Models.Result obj)
		{
			
					GIfSharePrize();
		});
	}
	public void ShareGIFVK () 
	{
	}

	public void ShareGIFWhatsApp ()
	{
		MNP.ShowPreloader("", "Loading");
		socialName = "WhatsApp";
		// Three paths. An unsaved GIF is saved, then uploaded and shared when OnFileSaved fires. A
		// saved GIF without a link is uploaded first. Otherwise the cached shareLink is sent
		// immediately.
		if (string.IsNullOrEmpty(gifRecorder.SavedFilePath))
		{
			gifRecorder.Save();
			gifRecorder.OnFileSaved += delegate(int workerID, string filePath){
				Upload(()=>
				{
					UM_ShareUtility.WhatsappShare(shareLink);
                    GIfSharePrize();
				});
			};
			return;
		}
		if (string.IsNullOrEmpty(shareLink))
		{
			Upload(()=>
			{
				UM_ShareUtility.WhatsappShare(shareLink);
				GIfSharePrize();
			});
			return;
		}
		UM_ShareUtility.WhatsappShare(shareLink);
		GIfSharePrize();
		
	}

	public void ShareGIFUniversal ()
	{
		MNP.ShowPreloader("", "Loading");
		Debug.Log("StartedShare");
		socialName = "Univarsal";
		// Same three paths as ShareGIFWhatsApp, ending in the generic share sheet instead.
		if (string.IsNullOrEmpty(gifRecorder.SavedFilePath))
		{
			gifRecorder.Save();
			gifRecorder.OnFileSaved += delegate (int workerID, string filePath){
				Debug.Log("StartUpload");
				Upload(()=>
				{
					Debug.Log("UniversalShareWillBeDome");
					UM_ShareUtility.ShareMedia("gif replay", shareLink);
					GIfSharePrize();
				});
			};
			return;
		}
		Debug.Log("UploadWithotsave");
		 if (string.IsNullOrEmpty(shareLink))
		{
			Upload(()=>
			{
				UM_ShareUtility.ShareMedia("GIF Replay", shareLink);
				GIfSharePrize();
			});
		}
		else 
		{
			UM_ShareUtility.ShareMedia("GIF Replay", shareLink);
			GIfSharePrize();
		}
	}

	public void UpdateResultsBoard (ResultInfoPanel[] newResults)
	{
		// Keeps the array so that later UpdateOpponentTime calls can edit single rows and redraw.
		results = newResults; 
		UpdateResultsBoard();
	}

	public void UpdateOpponentTime (float time, int pos)
	{
		// Positions beyond the board are ignored. The time uses default float formatting, so 63.5f
		// becomes "63.5".
		if (pos < results.Length)
		{
			results[pos].result = ""+time;
			UpdateResultsBoard ();
		}
	}

	public void UpdateResultsBoard ()
	{
		// Fills one ResultInfo slot per result; ResultInfo must have at least that many entries.
		// Slots beyond results.Length keep their old state. The child order is 0 name, 1 icon, 2
		// result, 3 winner mark; only the player's row gets its background and the player colour.
		for (int i = 0; i < results.Length; i++)
		{
			ResultInfo[i].SetActive(true);
			Color playerColor = new Color(0.0880226418f ,0.676753998f ,0.313402444f ,1);
			Sprite icon = null; 

			switch (results[i].icon){
			case ResultInfoPanel.ResultIconType.Time: 
				icon = TimeIcon; 
				break;
			case ResultInfoPanel.ResultIconType.DriftPoints:
				icon = Drift;
				break;
			case ResultInfoPanel.ResultIconType.GymkhanaPoints:
				icon = resultIcons[1];
				break;
			}
			ResultInfo[i].GetComponent<Image>().enabled = results[i].isPlayer;
			Text t = ResultInfo[i].transform.GetChild(0).GetComponent<Text>();
			t.text = results[i].name;
			t.color = results[i].isPlayer? playerColor: Color.black;
			t = ResultInfo[i].transform.GetChild(2).GetComponent<Text>();
			t.text = results[i].result =="999"? " -  -  -" : results[i].result;
			t.color = results[i].isPlayer? playerColor : Color.black;
			Image im = ResultInfo[i].transform.GetChild(1).GetComponent<Image>();
			im.color = results[i].isPlayer? playerColor : Color.black;
			im.sprite = icon;
			im = ResultInfo[i].transform.GetChild(3).GetComponent<Image>();
			im.color = results[i].isPlayer? playerColor : Color.black;
			im.enabled = results[i].isWinner;

		}
	}

	/// <summary>
	/// After 1 s, replaces the money or XP counter with "+count".
	/// </summary>
	IEnumerator ShowPrizeCount (bool Money, int count)
	{
		yield return new WaitForSeconds(1);
		if (Money)
		{
			TotalMoney.text = "+" + count.ToString();
		}
		else 
		{
			TotalXP.text = "+" + count.ToString();
		}
	}
	public void WatchVideoToDoubleMoney ()
	{
		SocialManager.Access.LogEvent("Double Money button pressed");
		StartCoroutine(WaitForVideo());	
	}
	/// <summary>
	/// Polls with unscaled time for up to 5 s, so it still works while timeScale is 0. The reward
	/// handler is subscribed before the video is shown.
	/// </summary>
	IEnumerator WaitForVideo ()
	{
		GameManager.Access.CheckVideoAds();
		float timer = 5;
		MNP.ShowPreloader("", LanguageManager.Instance.GetTextValue("Loading"));
		while (!GameManager.Access.isVideoAdReady() && timer > 0)
		{
			timer -= Time.unscaledDeltaTime;
			yield return null;
		}
		MNP.HidePreloader();
	
		if (GameManager.Access.isVideoAdReady ())
		{
			GameManager.VideoWasShowen += GetExtraMoneyForVideo;
			GameManager.Access.ShowVideo ();
		}
		else 
		{
			MNPopup popup = new MNPopup("No internet connection", "Please, check it, or try later"); 
			popup.AddAction("Ok", ()=>{});
			popup.Show();
		}
	}
	void GetExtraMoneyForVideo ()
	{
		// Unsubscribes first so one video pays out once. The amount is parsed from the counter
		// minus its "+": a counter of "+120" adds 120 and then shows "+240" after 1 s. WasDoubled
		// blocks a second payout in this scene.
		GameManager.VideoWasShowen -= GetExtraMoneyForVideo;
		if (!WasDoubled)
		{
			GameManager.Access.Player.AddMoney(int.Parse(TotalMoney.text.Remove(0,1)));
			GameObject go = Instantiate<GameObject>(PrizePrefab, PrizePosition.transform);
			SetupPrize(go,false,DoubleMoney);
			StartCoroutine(ShowPrizeCount(true, int.Parse(TotalMoney.text.Remove(0,1))*2));
			WasDoubled = true;
			DoubleMoneyButton.OpenCloseObjectAnimation();
			GameManager.Access.Player.SavePlayerData ();
			SocialManager.Access.LogEvent("Money was doubled");
		}

	}
	
	/// <summary>
	/// The new prize is reset to the anchor origin and moved behind its siblings. Left prizes get
	/// an enter tween from (-550, 0). Child 1 receives the icon.
	/// </summary>
	public void SetupPrize (GameObject go, bool left, Sprite icon)
	{
		go.transform.localScale = new Vector3(1,1,1); 
		EasyTween et = go.GetComponent<EasyTween>();
		go.transform.SetAsFirstSibling();
		et.rectTransform.anchoredPosition = Vector2.zero;
		if (left)
		{
			et.SetAnimationPosition(new Vector2(-550, 0),et.rectTransform.anchoredPosition, et.animationParts.PositionPropetiesAnim.TweenCurveEnterPos, et.animationParts.PositionPropetiesAnim.TweenCurveExitPos);
		}
		go.transform.GetChild(1).GetComponent<Image>().sprite = icon;
	}

	IEnumerator CheckInternetConnection ()
	{
		// Stays false unless the OS reports a network and the ping completes within 1.2 s of
		// unscaled time.
		doHaveNetConnection = false;

		if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ||
			Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
		{
			Ping ping = new Ping("8.8.8.8");
			float timeLeft = 1.2f;
			while (!ping.isDone && timeLeft > 0)
			{
				timeLeft -= Time.unscaledDeltaTime;
				yield return null;
			}
			doHaveNetConnection = ping.isDone;
			ping.DestroyPing();
		}

	}

	IEnumerator ShowPrizes(bool doUsingBoosters, int moneyPrize,int XPPrize, int DriftPoints, bool IsPlayerWinner, bool showDoubleBtn)
	{
		// The connectivity check starts first so its result can be ready by the time the booster
		// step reads doHaveNetConnection.
		bool ShowAds = GameManager.Access.Player.DoUseAds();
		if (ShowAds)
		{
			StartCoroutine(CheckInternetConnection());
		}

		if (IsPlayerWinner)
		{
			// Winners first see half of each prize; the winner prize then raises the counters to
			// the full amounts. With 200 money and 100 XP, the counters read "+100" and "+50",
			// then "+200" and "+100".
			TotalXP.text = "+" + (XPPrize / 2).ToString(); 
			TotalMoney.text = "+" + (moneyPrize/2).ToString();
		}
		else 
		{
			TotalXP.text = "+" + XPPrize.ToString(); 
			TotalMoney.text = "+" + moneyPrize.ToString();
		}

		yield return new WaitForSeconds(1.25f);

		GameObject prize;
		if (IsPlayerWinner)
		{	
			prize = Instantiate<GameObject>(PrizePrefab, PrizePosition.transform);
			SetupPrize(prize,false,Winner);
			StartCoroutine(ShowPrizeCount(true, moneyPrize));
			yield return new WaitForSeconds(1);
			prize = Instantiate<GameObject>(PrizePrefab, PrizePosition.transform);
			SetupPrize(prize,true,Winner);
			StartCoroutine(ShowPrizeCount(false, XPPrize));
			yield return new WaitForSeconds(1);
		}
		if (showDoubleBtn)
		{
			DoubleMoneyButton.OpenCloseObjectAnimation();
		}
		if (DriftPoints > 0)
		{
			prize = Instantiate<GameObject>(PrizePrefab, PrizePosition.transform);
			SetupPrize(prize,true,Drift);
			StartCoroutine(ShowPrizeCount(false, XPPrize+DriftPoints));
			yield return new WaitForSeconds(1);
		}
		if (doUsingBoosters || (ShowAds && doHaveNetConnection))
		{
			prize = Instantiate<GameObject>(PrizePrefab, PrizePosition.transform);
			// The multiplier only changes the displayed XP and the icon: 2 gives the 200 icon, 2.5
			// the 250 icon, and anything else the 150 icon. With 100 XP, 40 drift and 1.5, the
			// counter shows "+210".
			float multiplier = GameManager.Access.Player.GetBoostMultiplier(ShowAds && doHaveNetConnection);
			Sprite boosterIcon = XPBooster150; 
			if (multiplier == 2) boosterIcon = XPBooster200; 
			else if (multiplier == 2.5f) boosterIcon = XPBosster250; 
			SetupPrize(prize,true,boosterIcon);
			StartCoroutine(ShowPrizeCount(false, (int)((XPPrize+DriftPoints)*multiplier)));
			yield return new WaitForSeconds(0.25f);
		}
		
		// The base amounts are handed to Player together with the ads flag. Money is added without
		// a multiplier. The buttons appear only after the data is saved.
		GameManager.Access.Player.PlusExperience(XPPrize + DriftPoints, ShowAds && doHaveNetConnection);
		GameManager.Access.Player.AddMoney(moneyPrize);

		GameManager.Access.Player.SavePlayerData ();
		RestartButton.OpenCloseObjectAnimation();
		BackToGarageButton.OpenCloseObjectAnimation();
	}

	public void SetGameDifficult (float d)
	{
		// Slider values are truncated, so 2.9 becomes difficulty 2.
		lm.SetDifficult((int)d); 
	}

	public void NextCamReplay ()
	{
		// When the current zone has no further camera, it is stopped and the next zone starts
		// looping. With 3 zones, moving on from index 2 wraps to 0.
		if (!replayZones[currentZoneId].NextCam(false))
		{
			replayZones[currentZoneId].Stop();
			currentZoneId++; 
			if (currentZoneId >= replayZones.Count)
			{
				currentZoneId = 0; 
			}
			replayZones[currentZoneId].LoopReplay();
			replayZones[currentZoneId].NextCam(true);
		}
	}
	public void PrevCamReplay ()
	{
		// Mirror of NextCamReplay; moving back from index 0 wraps to the last zone.
		if (!replayZones[currentZoneId].PrevCam(false))
		{
			replayZones[currentZoneId].Stop();
			currentZoneId--; 
			if (currentZoneId < 0)
			{
				currentZoneId = replayZones.Count-1;
			}
			replayZones[currentZoneId].LoopReplay();
			replayZones[currentZoneId].PrevCam(true);
		}
	}

	IEnumerator GifShower ()
	{
		yield return new WaitForSeconds(0.75f);
		if (replayZones.Count > 0)
		{
			currentZoneId = 0; 
			// Disables the main camera and points every replay camera at one shared RenderTexture,
			// which both GIF player images display. Without zones, only the small GIF view is
			// hidden.
			Camera.main.enabled = false;
			RenderTexture TempRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Default);
			gifPlayer.renderTexture = TempRT;
			foreach (GifZone gz in replayZones)
			{
				foreach (GifZone.ReplayCamera cam in gz.cams)
				{
					cam.cam.targetTexture = TempRT;
				}
			}
			replayZones[currentZoneId].NextCam(true);
			replayZones[0].LoopReplay();
			gifPlayer.destination.texture = TempRT;
			gifPlayer.fullGif.texture = TempRT;
			gifPlayer.fullGif.GetComponent<EasyTween>().OpenCloseObjectAnimation();
		}
		else 
		{
			SmallGif.SetActive(false);
		}
	}
	public void ShowFinishUI(ResultInfoPanel[] raceResults, bool doUsingBoosters, int moneyPrize, int XPPrize, int DriftPoints, bool IsPlayerWinner, bool _saveGhost, bool showD, bool DifficultAwalible)
	{
		saveGhost = _saveGhost;
		// Each of these tweens toggles, so they open or close relative to their state during the
		// race.
		Result.OpenCloseObjectAnimation();
		PauseButton.OpenCloseObjectAnimation();
		Finish.OpenCloseObjectAnimation();
		UpdateResultsBoard(raceResults);
		if (DifficultAwalible)
		{
			Difficult.value = lm.getSessionSettings().Difficult;
			Difficult.transform.parent.gameObject.SetActive(true);
		}
		StartCoroutine(GifShower());
		StartCoroutine(ShowPrizes(doUsingBoosters, moneyPrize, XPPrize, DriftPoints, IsPlayerWinner, showD));
	}

	void GetFramesFromGif ()
	{
		
		// Passes the recorder's frames and frame rate to the player before it starts.
		gifPlayer.SetParameters(gifRecorder.FPS, gifRecorder.Frames);
		gifPlayer.Play();
	}

	public void EnableAdsInGame ()
	{
		GameManager.Access.Player.SwitchGameAds(true);
		SocialManager.Access.LogEvent("Ads was enabled", 0, new Dictionary<string, object>
		{
			{ "Place", "Game" }
		});
		// JustEnabledAds makes FadeAction skip the fullscreen ad on this restart.
		JustEnabledAds = true; 
		Restart();
	}

	bool notifwasshowen; 
	public void Restart ()
	{
		
		// When ads are off and the game is not paused, the ads prompt is offered on the 9th race
		// and on every multiple of 25, including 0, at most once per scene. Showing it returns
		// without restarting: 50 races shows the prompt, 51 restarts.
		if (!notifwasshowen && !GameManager.Access.Pause && !GameManager.Access.Player.DoUseAds())
		 {
			if (GameManager.Access.Player.totalRaces == 9 || GameManager.Access.Player.totalRaces%25 == 0)
			{
				notifwasshowen = true;
				SocialManager.Access.LogEvent("Enable ads notification", GameManager.Access.Player.totalRaces);
				EnableAds.OpenCloseObjectAnimation();
				return;
			}
		 }
		print("Want to restart");
		restartScene = true; 
		Fade.OpenCloseObjectAnimation();
	}
	public void BackToGarage ()
	{
		restartScene = false;
		Fade.OpenCloseObjectAnimation();
	}
	IEnumerator WaitForBanner () 
	{
		// Waits at most 0.5 s of unscaled time. If no ad is ready, it proceeds at once through
		// AdWasWatchen.
		float timer = 0.5f;
		GameManager.Access.CheckAdsAndHash();
		while (!GameManager.Access.isFullscreenAdReady() && timer > 0)
		{
			timer -= Time.unscaledDeltaTime;
			yield return null;
		}
		
		if (GameManager.Access.isFullscreenAdReady ())
		{
			GameManager.FullScreenAdWasShowen += AdWasWatchen;
			GameManager.Access.ShowFullscreenAd ();
		}
		else 
		{
			AdWasWatchen();
		}

	}
	void AdWasWatchen ()
	{
		// Setting JustEnabledAds makes the second pass through FadeAction skip the ad branch and
		// load the scene.
		GameManager.FullScreenAdWasShowen -= AdWasWatchen;
		JustEnabledAds = true;
		FadeAction();
	}
	public void FadeAction ()
	{
		// saveGhost is cleared so that re-entering after an ad does not save the ghost twice.
		if (saveGhost)
		{
			MNP.ShowPreloader("", LanguageManager.Instance.GetTextValue("SavingGhost"));
			GameManager.Access.SaveGhost(SceneManager.GetActiveScene().name);
			MNP.HidePreloader();
			saveGhost = false; 
		}
		if (GameManager.Access.Player.DoUseAds() && doHaveNetConnection && !JustEnabledAds)
		{
			StartCoroutine(WaitForBanner());
			return;
		}

		if (restartScene)
		{
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		}
		else 
		{
			SceneManager.LoadScene("Garage");
		}
	}

	public void Upload (Action action)
	{
		StartCoroutine(UploadGIF(action));	
	}
	
	IEnumerator UploadGIF (Action action)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("api_key", "YOUR_GIPHY_API_KEY");
		// Reads the whole saved file. Both callers reach this only once SavedFilePath is set.
		form.AddBinaryData ("file", File.ReadAllBytes (gifRecorder.SavedFilePath));
		form.AddField("tags", "racing,drift,rally,skidrally");
		WWW www = new WWW ("https://upload.giphy.com/v1/gifs", form);
		yield return www;
		// Uploads the recorded GIF, then requests its record by the returned id to get the short
		// link. Every later share reuses shareLink; a failed request ends the share.
		if (!string.IsNullOrEmpty (www.error))
		{
			MNP.HidePreloader ();
			yield break;
		}
		// Expects a JSON object with a "data" object holding string fields. A response shaped
		// otherwise throws here, and the action is never invoked.
		Dictionary<string, object> responseObject = (Dictionary<string, object>)Json.Deserialize (www.text);
		Dictionary<string, object> data = (Dictionary<string, object>)responseObject ["data"];
		string id = (string)data ["id"];
		www = new WWW ("https://api.giphy.com/v1/gifs/" + id + "?api_key=YOUR_GIPHY_API_KEY");
		yield return www;
		if (!string.IsNullOrEmpty (www.error))
		{
			MNP.HidePreloader ();
			yield break;
		}
		responseObject = (Dictionary<string, object>)Json.Deserialize (www.text);
		data = (Dictionary<string, object>)responseObject ["data"];
		shareLink = (string)data ["bitly_gif_url"];
		action.Invoke ();
	}

		
	public void Pause (bool isOn)
	{
		// The flag is set immediately so that a resume ramp still running sees it and stops.
		GameManager.Access.Pause = isOn; 
		StartCoroutine(ExitFromPause(isOn));
	}
	IEnumerator ExitFromPause (bool InPause)
	{
		AudioManager.Access.TogglePauseSounds(InPause);
		if (!InPause)
		{
			// Resuming ramps timeScale up by 0.75 per unscaled second; from 0 it passes 0.95 after
			// about 1.27 s and then snaps to 1. Pausing again mid-ramp leaves timeScale alone.
			// Pausing sets timeScale to 0 one frame later.
			while (Time.timeScale < 0.95f && !GameManager.Access.Pause)
			{
				Time.timeScale += Time.unscaledDeltaTime * 0.75f;
				yield return null;
			}
			if(!GameManager.Access.Pause) Time.timeScale = 1;
		}
		else 
		{
			yield return null;
			Time.timeScale = 0;
		}
	}
}
