// The start: does the engine's and the scene's part for the scripts in src/, and no more. It sets
// PlayerPrefs from the arguments, makes the objects that the scene holds, sends Start, then
// FixedUpdate and Update every 0.02 s of game time, and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameScene {
	static GameObject[] sceneObjects;
	static Dictionary<GameObject, string> shown = new Dictionary<GameObject, string>();
	static int frame;

	/// <summary>
	/// Arguments: PlayerPrefs as key=value, seconds=N of game time to run (1 if none) and escape=N,
	/// the second at which Escape is pressed.
	/// </summary>
	public static void Main(string[] args) {
		float seconds = 1, escape = -1;
		foreach(string arg in args) {
			string[] pair = arg.Split('=');
			float value = float.Parse(pair[1], CultureInfo.InvariantCulture);
			if(pair[0] == "seconds") {
				seconds = value;
			} else if(pair[0] == "escape") {
				escape = value;
			} else {
				PlayerPrefs.SetFloat(pair[0], value);
			}
		}
		Load();
		Run(seconds, escape);
		Console.WriteLine(Time.time.ToString("0.00") + "s PlayerPrefs: " + string.Join(" ", PlayerPrefs.values.Select(p => p.Key + "=" + p.Value)));
	}

	/// <summary>
	/// Makes the scene's objects, wired as the scene wires them, with blank prefabs and clips, and
	/// sends them Start.
	/// </summary>
	public static void Load() {
		BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
		Add<AdManager>("AdManager");
		BuildBackground background = Add<BuildBackground>("Main Camera");
		background.gameObject.AddComponent<Camera>();
		foreach(FieldInfo field in typeof(BuildBackground).GetFields(declared)) {
			field.SetValue(background, field.FieldType == typeof(Text) ? Add<Text>(field.Name) : new GameObject(field.Name));
		}
		background.txtTimer.gameObject.AddComponent<Animator>();
		audioController audio = Add<audioController>("MainAudio");
		foreach(FieldInfo field in typeof(audioController).GetFields(declared)) {
			field.SetValue(audio, new AudioClip { name = field.Name });
		}
		audio.gameObject.AddComponent<AudioSource>();
		audio.gameObject.AddComponent<AudioSource>();
		blastButtonController blast = Add<blastButtonController>("Canvas");
		blast.btnBlastLeft = Add<Button>("btnBlastLeft");
		blast.btnBlastRight = Add<Button>("btnBlastRight");
		foreach(string name in new[] { "tglPlayPauseLeft", "tglPlayPauseRight", "tglMultiBomb", "tglBombControl", "tglWallPass", "tglBombPass", "tglBombProof" }) {
			Add<Toggle>(name);
		}
		foreach(string name in new[] { "btnBlastLeft", "btnBlastRight", "tglPlayPauseLeft", "tglPlayPauseRight" }) {
			GameObject.Find(name).AddComponent<RectTransform>();
		}
		Add<Text>("lblRange");
		Add<Text>("txtGameOver");
		Add<Animator>("panelGameOver");
		sceneObjects = GameObject.all.ToArray();
		Send("Start");
		Console.WriteLine("ad settings: stageAd " + AdManager.stageAd + ", timerAdEvery " + AdManager.timerAdEvery + ", rewardedAdEvery " + AdManager.rewardedAdEvery);
	}

	/// <summary>
	/// Sends FixedUpdate and Update every 0.02 s of game time until the given second, or until the
	/// game loads another scene, which this host has not got. Escape is down in the frame of the
	/// escape second.
	/// </summary>
	public static void Run(float until, float escape = -1) {
		string scene = SceneManager.GetActiveScene().name;
		while(frame * 0.02f < until && SceneManager.GetActiveScene().name == scene) {
			frame++;
			Time.time = frame * 0.02f;
			Input.keyDown = frame == Mathf.RoundToInt(escape * 50) ? KeyCode.Escape : KeyCode.None;
			bool built = GameObject.all.Count > sceneObjects.Length;
			Send("FixedUpdate");
			Send("Update");
			if(!built && GameObject.all.Count > sceneObjects.Length) {
				Console.WriteLine(Map());
			}
			Show();
		}
	}

	/// <summary>
	/// The built grid, top row first: # block, = plain block, % wall, D door, P power-up, A ad wall,
	/// b d s o k the enemies (balloon, dungli, sherkhan, octopus, kabila), @ the player.
	/// </summary>
	public static string Map() {
		Dictionary<string, char> symbols = new Dictionary<string, char> { ["block"] = '#', ["blockPlain"] = '=', ["Wall"] = '%', ["Door"] = 'D', ["Power"] = 'P', ["Ad"] = 'A', ["enemyBalloon"] = 'b', ["enemyDungli"] = 'd', ["enemySherkhan"] = 's', ["enemyOctopus"] = 'o', ["enemyKabila"] = 'k', ["bomber"] = '@' };
		char[][] rows = Enumerable.Range(0, 11).Select(i => new string('.', 51).ToCharArray()).ToArray();
		foreach(GameObject o in GameObject.all.Where(o => o.name.EndsWith("(Clone)") || o.name == "bomber")) {
			Vector3 position = o.transform.position;
			rows[Mathf.RoundToInt(-BuildBackground.first_block_y - position.y)][Mathf.RoundToInt(position.x - BuildBackground.first_block_x)] = symbols[o.tag != "Untagged" ? o.tag : o.name.Replace("(Clone)", "")];
		}
		return string.Join("\n", rows.Select(row => new string(row)));
	}

	static T Add<T>(string name) where T : Component, new() {
		return new GameObject(name).AddComponent<T>();
	}

	static void Send(string methodName) {
		foreach(GameObject o in sceneObjects) {
			o.SendMessage(methodName);
		}
	}

	/// <summary>
	/// Prints the HUD texts, toggles and buttons that changed since the last frame.
	/// </summary>
	static void Show() {
		foreach(GameObject o in sceneObjects) {
			string state = string.Join(", ", o.GetComponents<Component>().Select(component => component switch {
				Text text => "\"" + text.text + "\"",
				Toggle toggle => toggle.isOn ? "on" : "off",
				Button button => button.interactable ? "usable" : "not usable",
				RectTransform rect => "scale " + rect.localScale.x,
				_ => null
			}).Where(s => s != null));
			if(state != shown.GetValueOrDefault(o, string.Empty)) {
				shown[o] = state;
				Console.WriteLine(Time.time.ToString("0.00") + "s " + o.name + ": " + state);
			}
		}
	}
}
