/*
 * Drives the example scene through GameScene under xUnit and checks the stage build, the clock,
 * lives, the HUD, sound, the blast button and the ad flow. Each test sets PlayerPrefs or static
 * fields, calls GameScene.Load, then moves game time forward with GameScene.Run to a chosen
 * second. It then inspects the printed map, components found by name, the active scene's name and
 * the captured console output. The constructor restores the static state and redirects Console
 * before each test, so every check on output sees only that test's own lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using admob;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The scene is made by the example's code. Game and engine state is static, so each test starts
/// from the values that every static field had before the first test, a new one where it holds an
/// object; the tests of this one class run one at a time.
/// </summary>
public class GameTests {
	/// <summary>
	/// Runs once, when GameTests is first used, and takes a snapshot of every non-const static
	/// field of every type in the assemblies that hold these three types, skipping types whose
	/// names begin with '&lt;'.
	/// </summary>
	static Dictionary<FieldInfo, object> initial = new[] { typeof(BuildBackground), typeof(GameObject), typeof(GameScene) }
		.SelectMany(type => type.Assembly.GetTypes()).Where(type => !type.Name.StartsWith("<"))
		.SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(field => !field.IsLiteral)
		.ToDictionary(field => field, field => field.GetValue(null));
	StringWriter output = new StringWriter();

	public GameTests() {
		foreach(KeyValuePair<FieldInfo, object> field in initial) {
			// Nulls, strings and value types are written back as they were captured. Any other
			// object is swapped for a new instance of its own runtime type, so GameObject.all,
			// PlayerPrefs.values and GameScene.shown each come back as empty collections.
			field.Key.SetValue(null, field.Value is null or string or ValueType ? field.Value : Activator.CreateInstance(field.Value.GetType()));
		}
		// No ad-settings server unless a test starts one: the request fails at once.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
		// From here on, every Console.WriteLine of the game and the stubs goes to this test's
		// writer, which Shown and the "log:" checks read.
		Console.SetOut(output);
	}

	static T Get<T>(string name) {
		return GameObject.Find(name).GetComponent<T>();
	}

	static string Scene() {
		return SceneManager.GetActiveScene().name;
	}

	/// <summary>
	/// Splitting on the marker gives one more piece than there are matches. For example, two "ad:
	/// Tapjoy" lines split into 3 pieces, which gives 2.
	/// </summary>
	int Shown(string network) {
		return output.ToString().Split("ad: " + network).Length - 1;
	}

	static int[] Count(string map, params string[] kinds) {
		// For each kind, counts the map characters that appear in that kind's string, so "%DPA"
		// counts walls, doors, power-ups and ad walls together.
		return kinds.Select(kind => map.Count(kind.Contains)).ToArray();
	}

	[Fact]
	public void StageBuildPlacesWallsEnemiesPlayerAndHud() {
		GameScene.Load();
		GameScene.Run(0.1f);
		string map = GameScene.Map();
		string[] rows = map.Split('\n');
		// The 51 wall cells include the one door, the one power-up and the one ad wall, which
		// leaves 48 plain walls.
		Assert.Equal(new[] { 51, 1, 1, 6, 8, 165, 51 }, Count(map, "%DPA", "D", "P", "A", "b", "#", "="));
		// The player on cell 1; cells 2 and 50, beside it and above it, stay free.
		Assert.StartsWith("#@.", rows[9]);
		Assert.Equal('.', rows[8][1]);
		Assert.Equal(new[] { "TIME 180", "STAGE 1", "LIFE 3" }, new[] { "txtTimer", "txtStage", "txtLife" }.Select(name => Get<Text>(name).text));
		Assert.Equal(1, Get<RectTransform>("tglPlayPauseLeft").localScale.x);
	}

	[Fact]
	public void WallsCapAt110AndLaterStagesUseTheLastEnemyMix() {
		PlayerPrefs.SetInt("stage", 11);
		GameScene.Load();
		GameScene.Run(0.1f);
		// Stage 11 is expected to reach the cap of 110 wall cells, 11 of them ad walls, and to
		// hold 2 + 5 + 5 + 4 + 4 = 20 enemies.
		Assert.Equal(new[] { 110, 11, 2, 5, 5, 4, 4 }, Count(GameScene.Map(), "%DPA", "A", "b", "d", "s", "o", "k"));
	}

	[Fact]
	public void ClockCountsDownToATimeUpLoss() {
		GameScene.Load();
		GameScene.Run(5.5f);
		Assert.Equal("TIME 175", Get<Text>("txtTimer").text);
		Assert.Equal(175, Get<Animator>("txtTimer").GetInteger("timeValue"));
		// The clock has run out by 180.1 s, so one life is gone: 3 becomes 2.
		GameScene.Run(180.1f);
		Assert.Equal("OPPS!! TIME UP!!", Get<Text>("txtGameOver").text);
		Assert.Equal(2, BuildBackground.lifeCount);
		// The stage keeps running while the ad shows or the next scene loads: no second loss.
		GameScene.Run(183.1f);
		Assert.Equal("stageInfo", Scene());
		// The saved lifeCount is still 2 after the scene change, which shows that the time-up loss
		// was counted only once.
		GameScene.Run(183.2f);
		Assert.Equal(2, PlayerPrefs.GetInt("lifeCount"));
	}

	[Fact]
	public void LosingALifeSavesItThenAStageAdLoadsStageInfo() {
		PlayerPrefs.SetInt("music", 1);
		GameScene.Load();
		GameScene.Run(0.1f);
		BuildBackground.GameOver(true);
		AudioSource[] sources = GameObject.Find("MainAudio").GetComponents<AudioSource>();
		Assert.False(sources[0].isPlaying);
		Assert.Equal("gameover", sources[1].clip.name);
		Assert.Equal(2, PlayerPrefs.GetInt("lifeCount"));
		Assert.Equal("OPPS!! TIME UP!!", Get<Text>("txtGameOver").text);
		Assert.True(Get<Animator>("panelGameOver").GetBool("gameOver"));
		GameScene.Run(3);
		// The reset left the active scene a default struct, so its name is null until something
		// loads a scene. At 3 s nothing has loaded yet.
		Assert.Null(Scene());
		// By 3.2 s the Tapjoy stage ad has shown once, and its dismissal has loaded stageInfo.
		GameScene.Run(3.2f);
		Assert.Equal(1, Shown("Tapjoy"));
		Assert.Equal("stageInfo", Scene());
	}

	[Fact]
	public void LosingTheLastLifeFallsBackToAMultipleOfFiveAndStageSelection() {
		PlayerPrefs.SetInt("stage", 13);
		PlayerPrefs.SetInt("lifeCount", 1);
		GameScene.Load();
		GameScene.Run(0.1f);
		BuildBackground.GameOver();
		Assert.Equal("GAME OVER", Get<Text>("txtGameOver").text);
		Assert.True(Get<Animator>("panelGameOver").GetBool("gameOver"));
		// Stage 13 falls back to 10, the multiple of five below it, and lives are refilled to 3.
		Assert.Equal(new[] { 10, 3 }, new[] { PlayerPrefs.GetInt("stage"), PlayerPrefs.GetInt("lifeCount") });
		GameScene.Run(4);
		// The last life lost is expected to go straight to stage selection with no ad from either
		// network.
		Assert.Equal(0, Shown("Tapjoy") + Shown("AdMob"));
		Assert.Equal("stageSelection", Scene());
		BuildBackground.stage = 5;
		BuildBackground.resetData();
		// Resetting from stage 5 is expected to save stage 1.
		Assert.Equal(1, PlayerPrefs.GetInt("stage"));
	}

	[Fact]
	public void SavedUpgradesSetTheHudAndToggles() {
		foreach(string key in new[] { "bombTimerControl", "wallPassThrough", "bombPassThrough", "bombProof", "controls" }) {
			PlayerPrefs.SetInt(key, 1);
		}
		PlayerPrefs.SetInt("bombRange", 3);
		PlayerPrefs.SetFloat("bombTimer", 2.5f);
		GameScene.Load();
		Assert.Equal("3X", Get<Text>("lblRange").text);
		Assert.All(new[] { "tglMultiBomb", "tglBombControl", "tglWallPass", "tglBombPass", "tglBombProof" }, name => Assert.True(Get<Toggle>(name).isOn));
		Assert.Equal(new[] { 0.75f, 1 }, new[] { "btnBlastRight", "tglPlayPauseRight" }.Select(name => Get<RectTransform>(name).localScale.x));
	}

	[Fact]
	public void ZeroOrUnsetPrefsKeepTheDefaults() {
		PlayerPrefs.SetInt("bombRange", 0);
		PlayerPrefs.SetFloat("bombTimer", 3);
		GameScene.Load();
		Assert.Equal(1, BuildBackground.bombRange);
		// Text.text starts as null in the stub, so null here means nothing wrote the range label
		// for a range of 0.
		Assert.Null(Get<Text>("lblRange").text);
		Assert.False(Get<Toggle>("tglMultiBomb").isOn);
		// A scale of 0 is the stub's untouched default, so the left blast button was never
		// rescaled.
		Assert.Equal(0, Get<RectTransform>("btnBlastLeft").localScale.x);
	}

	[Fact]
	public void AllClearPlaysOnceWhenNoEnemyIsLeft() {
		PlayerPrefs.SetInt("sfx", 1);
		GameScene.Load();
		AudioSource effects = GameObject.Find("MainAudio").GetComponents<AudioSource>()[1];
		BuildBackground.enemyAlive = 1;
		GameScene.Run(0.1f);
		// With an enemy counted as alive, no all-clear sound is expected.
		Assert.False(effects.isPlaying);
		BuildBackground.enemyAlive = 0;
		GameScene.Run(0.2f);
		Assert.Equal("allClear", effects.clip.name);
		effects.Stop();
		// Running another 0.8 s after Stop must not start the clip again, so the sound plays once
		// per clear.
		GameScene.Run(1);
		Assert.False(effects.isPlaying);
	}

	[Fact]
	public void EscapeLeavesForStageSelectionAndQuittingPauses() {
		GameScene.Load();
		// Escape falls on frame RoundToInt(5 × 50) = 250, which is 5.00 s. That frame loads
		// stageSelection, and the changed scene name ends Run's loop, which leaves Time.time at 5.
		GameScene.Run(10, 5);
		Assert.Equal("stageSelection", Scene());
		Assert.Equal(5, Time.time, 2);
		Assert.True(BuildBackground.isGamePaused);
		BuildBackground.isGamePaused = false;
		// The engine would send OnApplicationQuit itself; here the test sends it by name.
		GameObject.Find("AdManager").SendMessage("OnApplicationQuit");
		Assert.True(BuildBackground.isGamePaused);
	}

	[Fact]
	public void SoundFollowsThePrefs() {
		PlayerPrefs.SetInt("music", 1);
		PlayerPrefs.SetInt("sfx", 1);
		GameScene.Load();
		GameObject mainAudio = GameObject.Find("MainAudio");
		AudioSource[] sources = mainAudio.GetComponents<AudioSource>();
		Assert.Equal("stageTheme", sources[0].clip.name);
		Assert.True(sources[0].isPlaying);
		mainAudio.SendMessage("changeAudioToDoor");
		Assert.Equal("doorFoundTheme", sources[0].clip.name);
		mainAudio.SendMessage("pause");
		Assert.False(sources[0].isPlaying);
		mainAudio.SendMessage("resume");
		Assert.True(sources[0].isPlaying);
		mainAudio.SendMessage("stop");
		Assert.False(sources[0].isPlaying);
		foreach(string clip in new[] { "blast", "powerup", "allClear", "gameover", "stageover" }) {
			// Clips whose names end in "over" go through playAudio and the others through
			// playClip. Both paths are expected to set the second source's clip.
			mainAudio.SendMessage(clip.EndsWith("over") ? "playAudio" : "playClip", clip);
			Assert.Equal(clip, sources[1].clip.name);
		}
	}

	[Fact]
	public void SoundOffInThePrefsPlaysNothing() {
		// No music or sfx key is set, and an unset key reads 0 in the stub PlayerPrefs.
		GameScene.Load();
		GameObject mainAudio = GameObject.Find("MainAudio");
		mainAudio.SendMessage("changeAudioToDoor");
		mainAudio.SendMessage("playClip", "blast");
		mainAudio.SendMessage("playAudio", "gameover");
		Assert.DoesNotContain(mainAudio.GetComponents<AudioSource>(), source => source.isPlaying);
	}

	[Fact]
	public void BlastButtonNeedsBombControlAndABomb() {
		PlayerPrefs.SetInt("controls", 1);
		PlayerPrefs.SetInt("bombTimerControl", 1);
		GameScene.Load();
		GameScene.Run(0.1f);
		Button button = Get<Button>("btnBlastRight");
		Assert.False(button.interactable);
		BuildBackground.bombCount = 1;
		GameScene.Run(0.2f);
		Assert.True(button.interactable);
		GameObject.Find("Canvas").SendMessage("btnBlastPressed");
		// The press is sent by name to Canvas, as a button's click would send it, and is expected
		// to set the static blastBomb flag.
		Assert.True(BuildBackground.blastBomb);
	}

	[Fact]
	public async Task AdSettingsComeFromTheServer() {
		WebApplication server = AdsServer.Create("5081", Path.Combine(AppContext.BaseDirectory, "adsettings.json"));
		await server.StartAsync();
		// Load requests the ad settings during Start, so the proxy must point at the server before
		// Load. The stub WWW waits for the reply inside its constructor, so the server can stop
		// right after Load.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:5081");
		GameScene.Load();
		await server.StopAsync();
		Assert.Equal(new[] { 3, 4 }, new[] { AdManager.timerAdEvery, AdManager.rewardedAdEvery });
		Assert.True(AdManager.stageAd);
		Assert.True(Admob.Instance().isInterstitialReady());
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		Assert.True(GameObject.Find("AdManager").keptOnLoad);
	}

	[Fact]
	public async Task AdSettingsKeepTheDefaultsWhenTheReplyFails() {
		GameScene.Load();
		// With the default proxy no server answers, and the failed request is expected to be
		// logged as an error.
		Assert.Contains("log: Error: ", output.ToString());
		string file = Path.GetTempFileName();
		File.WriteAllText(file, "{ \"bad\": { \"stageAd\": \"N\", \"timerAdEvery\": \"x\", \"rewardedAdEvery\": \"5\" } }");
		WebApplication server = AdsServer.Create("5082", file);
		await server.StartAsync();
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:5082");
		// Posting an unknown package gets the server's "Failed" reply, which must not raise an
		// exception.
		AdManager.PackageName = "unknown";
		GameObject.Find("AdManager").SendMessage("getAdType");
		Assert.DoesNotContain("Exception", output.ToString());
		AdManager.PackageName = "bad";
		GameObject.Find("AdManager").SendMessage("getAdType");
		await server.StopAsync();
		// The "bad" package's settings are expected to end in a FormatException, which the stub
		// coroutine runner logs. The defaults false, 1 and 2 must survive this.
		Assert.Contains("log: FormatException", output.ToString());
		Assert.False(AdManager.stageAd);
		Assert.Equal(new[] { 1, 2 }, new[] { AdManager.timerAdEvery, AdManager.rewardedAdEvery });
	}

	[Fact]
	public void StageAdShowsTapjoyAndItsDismissalLoadsThePendingScene() {
		GameScene.Load();
		GameScene.Run(0.1f);
		AdManager.SceneToLoad = "stageInfo";
		// The stub Tapjoy calls its dismiss event inside ShowContent, so the pending scene has
		// loaded and SceneToLoad is cleared before this call returns.
		AdManager.Instance.showFullScreenAd(true);
		Assert.Equal(1, Shown("Tapjoy"));
		Assert.Equal("stageInfo", Scene());
		Assert.Empty(AdManager.SceneToLoad);
		// A second on, the placement has content again for the next call that is due.
		AdManager.rewardedAdEvery = 1;
		GameScene.Run(Time.time + 1.1f);
		AdManager.Instance.showFullScreenAd(true);
		Assert.Equal(2, Shown("Tapjoy"));
	}

	[Fact]
	public void StageAdsShowOnTheFirstCallThenEveryThirdAndFallBackToAdMob() {
		GameScene.Load();
		AdManager.SceneToLoad = "stageInfo";
		// Tapjoy has not connected yet: AdMob shows, and the first call's chance stays open.
		AdManager.Instance.showFullScreenAd(true);
		Assert.Equal(new[] { 0, 1 }, new[] { Shown("Tapjoy"), Shown("AdMob") });
		List<int> tapjoyCalls = new List<int>();
		for(int call = 1; call <= 9; call++) {
			// A second on, both networks have loaded again.
			GameScene.Run(Time.time + 1.1f);
			int before = Shown("Tapjoy");
			AdManager.Instance.showFullScreenAd(true);
			if(Shown("Tapjoy") > before) {
				tapjoyCalls.Add(call);
			}
		}
		Assert.Equal(new[] { 1, 3, 6, 9 }, tapjoyCalls);
		// Calls 2, 4, 5, 7 and 8 fall to AdMob, five in all, and together with the AdMob ad before
		// the loop that makes 6.
		Assert.Equal(6, Shown("AdMob"));
		AdManager.rewardedAdEvery = 0;
		AdManager.stageAd = false;
		GameScene.Run(Time.time + 1.1f);
		int shown = Shown("Tapjoy") + Shown("AdMob");
		// With stageAd false and rewardedAdEvery 0, no network is expected to show anything.
		AdManager.Instance.showFullScreenAd(true);
		Assert.Equal(shown, Shown("Tapjoy") + Shown("AdMob"));
	}

	[Fact]
	public void TimerAdShowsAdMobAndClosingAnAdResumesOrLoadsThePendingScene() {
		GameScene.Load();
		Toggle pause = Get<Toggle>("tglPlayPauseLeft");
		pause.isOn = true;
		AdManager.Instance.showFullScreenAd(false);
		Assert.Equal(1, Shown("AdMob"));
		Assert.False(pause.isOn);
		pause.isOn = true;
		// No game time passes between the two calls, and no second AdMob ad is expected, yet the
		// pause toggle must still be cleared.
		AdManager.Instance.showFullScreenAd(false);
		Assert.Equal(1, Shown("AdMob"));
		Assert.False(pause.isOn);
		AdManager.SceneToLoad = "stageInfo";
		// Calling the close handler directly with a pending scene set is expected to load that
		// scene.
		AdManager.Instance.onInterstitialEvent(AdmobEvent.onAdClosed, string.Empty);
		Assert.Equal("stageInfo", Scene());
	}
}
