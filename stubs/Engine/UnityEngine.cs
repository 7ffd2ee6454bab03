// Stand-in for the Unity engine (namespaces UnityEngine, UnityEngine.UI and
// UnityEngine.SceneManagement): the members that src/ calls and the few that a host needs. It
// draws and plays nothing; a clip played, a scene loaded and Debug.Log each print one line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
	public class Object {
		public string name;
		public bool keptOnLoad;

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
			// Unlike Unity, which copies every component and child of the original and applies the
			// rotation, this clone gets only the name with "(Clone)", the tag and the position;
			// the rotation is ignored.
			GameObject clone = new GameObject(original.name + "(Clone)");
			clone.tag = original.tag;
			clone.transform.position = position;
			return clone;
		}

		public static void DontDestroyOnLoad(Object target) {
			target.keptOnLoad = true;
		}
	}

	public class GameObject : Object {
		public static List<GameObject> all = new List<GameObject>();
		public string tag = "Untagged";
		public Transform transform = new Transform();
		List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			all.Add(this);
		}

		public static GameObject Find(string name) {
			return all.Find(o => o.name == name);
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() {
			return GetComponents<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>() {
			return components.OfType<T>().ToArray();
		}

		/// <summary>
		/// Calls the named method, public or not, on each component that has it.
		/// </summary>
		public void SendMessage(string methodName, object value = null) {
			// Unity's SendMessage by default logs an error when no component has the method; here
			// that case does nothing.
			foreach(Component component in components.ToArray()) {
				MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if(method != null) {
					method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new object[] { value }, null);
				}
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>() {
			return gameObject.GetComponents<T>();
		}
	}

	public class MonoBehaviour : Component {
		/// <summary>
		/// Runs the coroutine to its end at once; an exception in it is logged, as the engine does.
		/// </summary>
		public void StartCoroutine(IEnumerator routine) {
			try {
				while(routine.MoveNext()) {
				}
			} catch(Exception e) {
				Debug.Log(e.GetType().Name + ": " + e.Message);
			}
		}
	}

	public class Transform : Component {
		/// <summary>
		/// Both start as the zero vector here, while Unity starts localScale at one on each axis,
		/// so a scale that is never set reads 0.
		/// </summary>
		public Vector3 position, localScale;
	}

	public class RectTransform : Transform {
	}

	/// <summary>
	/// Orthographic, at the origin.
	/// </summary>
	public class Camera : Component {
		public float orthographicSize = 5;

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			float halfHeight = orthographicSize, halfWidth = orthographicSize * Screen.width / Screen.height;
			return new Vector3((position.x * 2 / Screen.width - 1) * halfWidth, (position.y * 2 / Screen.height - 1) * halfHeight, position.z);
		}
	}

	public static class Screen {
		public static int width = 1920, height = 1080, sleepTimeout;
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
	}

	/// <summary>
	/// The host sets time; loading a scene restarts timeSinceLevelLoad.
	/// </summary>
	public static class Time {
		public static float time, levelLoadTime;
		public static float timeSinceLevelLoad => time - levelLoadTime;
	}

	public static class Mathf {
		public static int CeilToInt(float f) {
			return (int) Math.Ceiling(f);
		}

		public static int FloorToInt(float f) {
			return (int) Math.Floor(f);
		}

		public static int RoundToInt(float f) {
			return (int) Math.Round(f);
		}
	}

	public static class Random {
		static System.Random random = new System.Random();

		/// <summary>
		/// The max is excluded.
		/// </summary>
		public static int Range(int min, int max) {
			return random.Next(min, max);
		}
	}

	/// <summary>
	/// Kept in memory; an unset key reads 0.
	/// </summary>
	public static class PlayerPrefs {
		public static Dictionary<string, float> values = new Dictionary<string, float>();

		public static float GetFloat(string key) {
			return values.GetValueOrDefault(key);
		}

		public static int GetInt(string key) {
			return (int) GetFloat(key);
		}

		public static void SetFloat(string key, float value) {
			values[key] = value;
		}

		public static void SetInt(string key, int value) {
			values[key] = value;
		}
	}

	public enum KeyCode { None, Escape }

	/// <summary>
	/// The host sets the key pressed in this frame.
	/// </summary>
	public static class Input {
		public static KeyCode keyDown;

		public static bool GetKeyDown(KeyCode key) {
			return key == keyDown;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Quaternion {
		public static Quaternion Euler(Vector3 euler) {
			// Returns a default Quaternion whatever the angles are, unlike Unity, which builds the
			// rotation they describe.
			return new Quaternion();
		}
	}

	public class Animator : Component {
		Dictionary<string, int> parameters = new Dictionary<string, int>();

		public void SetInteger(string name, int value) {
			parameters[name] = value;
		}

		public int GetInteger(string name) {
			return parameters.GetValueOrDefault(name);
		}

		public void SetTrigger(string name) {
			parameters[name] = 1;
		}

		public bool GetBool(string name) {
			return GetInteger(name) == 1;
		}
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public bool isPlaying;
		bool paused;

		public void Play() {
			isPlaying = true;
			Console.WriteLine("sound: " + clip.name);
		}

		public void Stop() {
			isPlaying = paused = false;
		}

		public void Pause() {
			paused = isPlaying;
			isPlaying = false;
		}

		public void UnPause() {
			isPlaying |= paused;
			paused = false;
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine("log: " + message);
		}
	}

	public static class JsonUtility {
		public static T FromJson<T>(string json) {
			return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
		}
	}

	public class WWWForm {
		public Dictionary<string, string> fields = new Dictionary<string, string>();

		public void AddField(string fieldName, string value) {
			fields[fieldName] = value;
		}
	}

	/// <summary>
	/// Posts the form when made and waits for the reply, so a coroutine that yields it finds it
	/// done.
	/// </summary>
	public class WWW {
		public string text, error;

		public WWW(string url, WWWForm form) {
			using HttpClient client = new HttpClient();
			try {
				HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
				text = response.Content.ReadAsStringAsync().Result;
				if(!response.IsSuccessStatusCode) {
					error = (int) response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch(AggregateException e) {
				error = e.InnerException.Message;
			}
		}
	}

	public class HideInInspector : Attribute {
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}

	public class Toggle : Component {
		public bool isOn;
	}

	public class Button : Component {
		public bool interactable = true;
	}
}

namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name;
	}

	public static class SceneManager {
		static Scene activeScene;

		public static Scene GetActiveScene() {
			return activeScene;
		}

		public static void LoadScene(string sceneName) {
			// Only the name and the load time change; unlike Unity, no object of the old scene is
			// destroyed, and the load is not put off to the end of the frame.
			activeScene.name = sceneName;
			Time.levelLoadTime = Time.time;
			Console.WriteLine("scene: " + sceneName);
		}
	}
}
