/*
 * Drives full-screen ads across scenes from one persistent instance. Start sets up AdMob and
 * fetches the frequency settings from a web API, while Update connects Tapjoy, requests its
 * "StageStart" placement once, and reloads both ad sources a second after any ad is shown. Game
 * code sets the static SceneToLoad and then calls showFullScreenAd. On every path SceneToLoad is
 * cleared and loaded, either at once or from the dismiss or close handler of the ad that was
 * shown. The static settings keep their defaults until the API reply arrives.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using TapjoyUnity;

public class AdManager: MonoBehaviour {

	/// <summary>
	/// Time at which the ads are reloaded; 0 means no reload is pending.
	/// </summary>
	private float nextAdLoad = 0;
	private int rewardedAdCount = 0;
	private int timerAdCount = 0;

	public static string PackageName = "bomberBlast.BombermanGameClassic.FreeDownload";	
	public static bool stageAd = true;
	public static int timerAdEvery = 1;
	public static int rewardedAdEvery = 2;
	public static string SceneToLoad = string.Empty;
	/// <summary>
	/// requestAd turns true once Tapjoy reports it is connected; adRequested makes the placement
	/// setup and the dismiss subscription happen only once.
	/// </summary>
	private bool requestAd = false;
	private bool adRequested = false;
	private string API_URL = "http://ads.example/casms/APIs/V1.1/AdsAPI.php";

	TJPlacement TJStageStart;

	public static AdManager Instance { get; set; }

	void Start() { 
		Instance = this;
        DontDestroyOnLoad(gameObject); 
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		admob.Admob.Instance().initAdmob("YOUR_ADMOB_BANNER_UNIT_ID","YOUR_ADMOB_INTERSTITIAL_UNIT_ID");
		
		admob.Admob.Instance().interstitialEventHandler += onInterstitialEvent;
		admob.Admob.Instance().rewardedVideoEventHandler += onInterstitialEvent;
		admob.Admob.Instance().loadInterstitial();

		getAdType();
	}

	void Update() {
		
		if(!requestAd) {
			if (!Tapjoy.IsConnected) {
				Tapjoy.Connect();
			} else {
				requestAd = true;
			}
		}
		
		// The dismiss handler is subscribed here, a single time, so that
		// HandlePlacementContentDismiss loads the pending scene after a Tapjoy ad.
		if(requestAd && !adRequested) {
			adRequested = true;
			TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
			TJStageStart = TJPlacement.CreatePlacement("StageStart");
			TJStageStart.RequestContent();
		}
		
		if(nextAdLoad > 0 && Time.time > nextAdLoad) {
			nextAdLoad = 0;
			admob.Admob.Instance().loadInterstitial();
			
			if(adRequested) {
				TJStageStart.RequestContent();
			}
		}
	}
	
	public void showFullScreenAd(bool isStageAd) {
		if(isStageAd) {
			rewardedAdCount++;
			// Shows on the first call, then on every call whose count is a multiple of
			// rewardedAdEvery + 1: with 2, that is calls 1, 3, 6 and 9; a value of 0 turns this
			// path off.
			if(adRequested && rewardedAdEvery > 0 && (rewardedAdCount == 1 || rewardedAdCount % (rewardedAdEvery + 1) == 0) && TJStageStart.IsContentReady()) {
				TJStageStart.ShowContent();
				nextAdLoad = Time.time + 1;
			} else {
				if(adRequested) {
					TJStageStart.RequestContent();
				}
				// If the ad could not show on the first call, the count is reset, so the next call
				// counts as the first again.
				if(rewardedAdCount == 1) {
					rewardedAdCount--;
				}
				// SceneToLoad is cleared before the load, so the close event of the interstitial
				// shown next takes the resume branch of onInterstitialEvent instead of loading a
				// scene again.
				string tmpScene = SceneToLoad;
				SceneToLoad = string.Empty;
				SceneManager.LoadScene(tmpScene);
				if(stageAd && admob.Admob.Instance().isInterstitialReady()) {
					admob.Admob.Instance().showInterstitial();
					nextAdLoad = Time.time + 1;
				}
			}
		} else {
			timerAdCount++;
			// Same rule with timerAdEvery: with 1, ads show on calls 1, 2, 4 and 6.
			if(timerAdEvery > 0 && (timerAdCount == 1 || timerAdCount % (timerAdEvery + 1) == 0) && admob.Admob.Instance().isInterstitialReady()) {
				admob.Admob.Instance().showInterstitial();
				nextAdLoad = Time.time + 1;
			} else {
				// With no ad shown, the toggle is turned off directly, just as the close handler
				// does.
				GameObject.Find("tglPlayPauseLeft").GetComponent<UnityEngine.UI.Toggle>().isOn = false;
			}
		}
	}
	
	void OnApplicationQuit() {
        BuildBackground.isGamePaused = true;
    }

	/// <summary>
	/// Also receives rewarded-video events. Closing an ad with no pending scene resumes play;
	/// otherwise the pending SceneToLoad is loaded.
	/// </summary>
	public void onInterstitialEvent(string eventName, string msg) { 
		if (eventName == admob.AdmobEvent.onAdClosed) {
			if(SceneToLoad == string.Empty) {
				GameObject.Find("tglPlayPauseLeft").GetComponent<UnityEngine.UI.Toggle>().isOn = false;
			} else {
				string tmpScene = SceneToLoad;
				SceneToLoad = string.Empty;
				SceneManager.LoadScene(tmpScene);
			}
		}		
	}
	
	public void HandlePlacementContentDismiss(TJPlacement placement) {
		string tmpScene = SceneToLoad;
		SceneToLoad = string.Empty;
		SceneManager.LoadScene(tmpScene);
	}
	
	void getAdType() {
        // making a web form
        //Create a new Form object
        WWWForm myform = new WWWForm();

        //add the form fields
        myform.AddField("apackage", PackageName);
        myform.AddField("enctype", "none");

        // Create a download object
        WWW download = new WWW(API_URL, myform);

        // Wait until the download is done
        StartCoroutine(WaitForRequest(download));
	}
	
	IEnumerator WaitForRequest(WWW www) {
		yield return www;

		// check for errors
		if (www.error == null) {
			AdInfo myInfo = AdInfo.CreateFromJSON(www.text);
			// An "N" only ever turns stage ads off. int.Parse throws on text that is not a number,
			// which ends the coroutine before the later assignments run.
			if(myInfo.status == "Success") {
				if(myInfo.ads.stageAd == "N") {
					stageAd = false;
				}
				timerAdEvery = int.Parse(myInfo.ads.timerAdEvery);
				rewardedAdEvery = int.Parse(myInfo.ads.rewardedAdEvery);
			}
		} else {
			Debug.Log("Error: " + www.error);
		}
	} 
}
