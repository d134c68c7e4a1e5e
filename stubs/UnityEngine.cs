// Stand-in for the Unity engine (3.x era API), which is a host program and is not rebuilt here.
// It keeps the members the game's scripts call and behaves as the engine did for them: objects and
// components, the life cycle, messages, coroutines, invokes, animation clips with events, scaled
// time, Resources, PlayerPrefs and level loading. The class StandIn is the host's hook: the start
// and the tests drive frames, place assets, press keys and build levels through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	/// <summary>
	/// Only two of Unity's wrap modes exist here; Unity also has Loop, PingPong and others.
	/// </summary>
	public enum WrapMode { Once, ClampForever }
	/// <summary>
	/// Only None and Escape, where Unity has a code for every key.
	/// </summary>
	public enum KeyCode { None, Escape }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	/// <summary>The host's side of the engine: frames, assets, keys, level building.</summary>
	public static class StandIn
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
		internal static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		internal static List<Routine> routines = new List<Routine>();
		internal static List<Repeat> invokes = new List<Repeat>();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static int frame, pendingLevel = -1;
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Builds the objects of a level when Application.LoadLevel asks for it.</summary>
		public static Action<int> LoadScene;
		/// <summary>Application.internetReachability answers from this.</summary>
		public static bool Reachable = true;
		/// <summary>Exceptions thrown by scripts: logged and kept, as the engine's console did.</summary>
		public static List<Exception> Errors = new List<Exception>();

		/// <summary>Forgets every object, asset, routine and invoke, and restarts the clock.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) Kill(go);
			objects.Clear(); assets.Clear(); pendingStart.Clear(); routines.Clear(); invokes.Clear(); keys.Clear(); Errors.Clear();
			frame = 0; pendingLevel = -1; Reachable = true;
			Time.time = 0; Time.deltaTime = 0; Time.timeScale = 1;
			Application.loadedLevel = 0;
		}

		/// <summary>Makes a built object tree an asset that Resources.Load returns; it leaves the scene.</summary>
		public static void Place(string path, Object asset)
		{
			GameObject go = asset as GameObject;
			if (go != null)
			{
				foreach (GameObject part in go.Tree()) { part.asset = true; objects.Remove(part); }
				go.selfActive = true;
			}
			assets[path] = asset;
		}

		public static void PressKey(KeyCode key) { keys.Add(key); }

		public static void SendApplicationQuit() { Broadcast("OnApplicationQuit", null); }

		public static void SendApplicationFocus(bool focus) { Broadcast("OnApplicationFocus", focus); }

		/// <summary>One frame: time, pending Main and Start, Update, coroutines, invokes, animations.</summary>
		public static void Step(float seconds)
		{
			frame++;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;

			List<MonoBehaviour> starting = pendingStart.Where(b => b && b.go.selfActive && b.enabled).ToList();
			pendingStart.RemoveAll(starting.Contains);
			foreach (MonoBehaviour b in starting) Call(b, "Main", null);
			foreach (MonoBehaviour b in starting) { b.started = true; Call(b, "Start", null); }

			foreach (MonoBehaviour b in Live().ToList())
				if (b && b.started && b.enabled && b.go.selfActive) Call(b, "Update", null);

			foreach (Routine r in routines.ToList())
				if (!r.owner) routines.Remove(r);
				else if (frame >= r.resumeFrame && Time.time >= r.wakeAt) r.Advance();

			foreach (Repeat i in invokes.ToList())
				if (!i.owner) invokes.Remove(i);
				else if (Time.time >= i.next && invokes.Contains(i)) { i.next += i.rate; Call(i.owner, i.method, null); }

			foreach (GameObject go in objects.ToList())
				if (go && go.selfActive) { Animation a = go.animation; if (a) a.Advance(Time.deltaTime); }

			keys.Clear();
			if (pendingLevel >= 0) LoadNow();
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			return objects.SelectMany(go => go.components).OfType<MonoBehaviour>();
		}

		static void Broadcast(string method, object arg)
		{
			foreach (MonoBehaviour b in Live().ToList())
				if (b && b.go.selfActive) Call(b, method, arg);
		}

		static void LoadNow()
		{
			int level = pendingLevel;
			pendingLevel = -1;
			foreach (GameObject go in objects.ToList())
				if (!go.Kept()) Kill(go);
			Application.loadedLevel = level;
			Debug.Log("-- level " + level + " --");
			if (LoadScene != null) LoadScene(level);
			Broadcast("OnLevelWasLoaded", level);
		}

		internal static void Kill(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			objects.Remove(go);
		}

		/// <summary>Awake once, then OnEnable, for a component whose object is in the scene and active.</summary>
		internal static void Wake(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || c.go.asset || !c.go.selfActive) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake", null);
				if (!b.started) pendingStart.Add(b);
			}
			if (b.enabled && b) Call(b, "OnEnable", null);
		}

		/// <summary>Calls a script's method by name with none or one argument; false when it has none.</summary>
		internal static bool Call(MonoBehaviour b, string name, object arg)
		{
			MethodInfo m = Find(b.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = new object[0];
			if (ps.Length == 1)
			{
				Type t = ps[0].ParameterType;
				try { args = new[] { arg == null ? (t.IsValueType ? Activator.CreateInstance(t) : null) : t.IsInstanceOfType(arg) ? arg : Convert.ChangeType(arg, t, CultureInfo.InvariantCulture) }; }
				catch (FormatException) { Debug.LogError(name + " of " + b.GetType().Name + " takes a " + t.Name + ", not " + arg); return true; }
			}
			try
			{
				object result = m.Invoke(b, args);
				if (result is IEnumerator e) b.StartCoroutine(e);
			}
			catch (TargetInvocationException x) { Fail(x.InnerException); }
			return true;
		}

		internal static void Fail(Exception x)
		{
			Errors.Add(x);
			Console.WriteLine("Exception: " + x.GetType().Name + ": " + x.Message);
		}

		static MethodInfo Find(Type type, string name)
		{
			MethodInfo found;
			if (methods.TryGetValue((type, name), out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
			return methods[(type, name)] = found;
		}
	}

	internal class Routine
	{
		internal MonoBehaviour owner;
		internal IEnumerator body;
		internal int resumeFrame;
		internal float wakeAt;

		internal void Advance()
		{
			bool more;
			try { more = body.MoveNext(); }
			catch (Exception x) { StandIn.Fail(x); more = false; }
			if (!more) { StandIn.routines.Remove(this); return; }
			resumeFrame = StandIn.frame + 1;
			WaitForSeconds wait = body.Current as WaitForSeconds;
			wakeAt = wait != null ? Time.time + wait.seconds : 0;
		}
	}

	internal class Repeat
	{
		internal MonoBehaviour owner;
		internal string method;
		internal float next, rate;
	}

	public class Object
	{
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static implicit operator bool(Object o) { return Alive(o); }

		internal static bool Alive(Object o) { return (object)o != null && !o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool la = Alive(a), lb = Alive(b);
			return (!la || !lb) ? la == lb : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object o) { return ReferenceEquals(this, o); }

		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		/// <summary>
		/// Only a GameObject can be copied here: any other original fails the cast, whereas Unity
		/// also copies components and assets.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = (GameObject)original;
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = Clone(source, null, map);
			copy.name = source.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			foreach (GameObject part in copy.Tree())
				foreach (Component c in part.components)
					CopyFields(c.original, c, map);
			foreach (GameObject part in copy.Tree())
				foreach (Component c in part.components.ToList()) StandIn.Wake(c);
			return copy;
		}

		static GameObject Clone(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.selfActive = source.selfActive;
			go.transform.localScale = source.transform.localScale;
			go.transform.rotation = source.transform.rotation;
			go.transform.position = source.transform.position;
			go.transform.parent = parent;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.original = source.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component added = (Component)Activator.CreateInstance(c.GetType());
				added.original = c;
				added.go = go;
				go.components.Add(added);
				map[c] = added;
			}
			foreach (Transform child in source.transform.children) Clone(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>Field values are copied; references into the copied tree point at the copy's parts.</summary>
		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			if (from is Transform) return;
			if (from is Behaviour) ((Behaviour)to).enabledValue = ((Behaviour)from).enabledValue;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(from);
					if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
					{
						Array mapped = (Array)array.Clone();
						for (int i = 0; i < mapped.Length; i++)
							if (array.GetValue(i) != null && map.ContainsKey(array.GetValue(i))) mapped.SetValue(map[array.GetValue(i)], i);
						value = mapped;
					}
					else if (value != null && map.ContainsKey(value)) value = map[value];
					f.SetValue(to, value);
				}
		}

		/// <summary>Keeps the object (or the component's object) and its children across a level load.</summary>
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? ((Component)o).go;
			go.keep = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return StandIn.objects.Where(go => go && go.selfActive).SelectMany(go => go.components)
				.Where(c => c && type.IsInstanceOfType(c)).ToArray();
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool asset, keep, selfActive = true;
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.go = this;
			components.Add(transform);
			StandIn.objects.Add(this);
		}

		internal IEnumerable<GameObject> Tree()
		{
			yield return this;
			foreach (Transform child in transform.children.ToList())
				foreach (GameObject part in child.gameObject.Tree()) yield return part;
		}

		internal bool Kept()
		{
			for (Transform t = transform; t != null; t = t.parent)
				if (t.go.keep) return true;
			return false;
		}

		public bool active
		{
			get { return selfActive; }
			set
			{
				if (selfActive == value) return;
				selfActive = value;
				Notify(value);
			}
		}

		void Notify(bool value)
		{
			if (asset || destroyed || selfActive != value) return;
			foreach (Component c in components.ToList())
				if (value) StandIn.Wake(c);
				else if (c is MonoBehaviour b && b.awoken && b.enabled) StandIn.Call(b, "OnDisable", null);
		}

		/// <summary>The whole tree changes first; then its scripts hear of it, parents first.</summary>
		public void SetActiveRecursively(bool state)
		{
			List<GameObject> changed = Tree().Where(part => part.selfActive != state).ToList();
			foreach (GameObject part in changed) part.selfActive = state;
			foreach (GameObject part in changed) part.Notify(state);
		}

		public Animation animation { get { return (Animation)GetComponent(typeof(Animation)); } }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.go = this;
			components.Add(c);
			StandIn.Wake(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => c && type.IsInstanceOfType(c)); }

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type) { return components.Where(c => c && type.IsInstanceOfType(c)).ToArray(); }

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }

		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			Send(new[] { this }, method, value, options);
		}

		public void BroadcastMessage(string method) { BroadcastMessage(method, null, SendMessageOptions.RequireReceiver); }

		public void BroadcastMessage(string method, object value, SendMessageOptions options)
		{
			Send(Tree().ToList(), method, value, options);
		}

		public void SendMessageUpwards(string method, object value, SendMessageOptions options)
		{
			List<GameObject> chain = new List<GameObject>();
			for (Transform t = transform; t != null; t = t.parent) chain.Add(t.go);
			Send(chain, method, value, options);
		}

		static void Send(IEnumerable<GameObject> targets, string method, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in targets)
				if (go && go.selfActive)
					foreach (Component c in go.components.ToList())
						if (c is MonoBehaviour b && b && StandIn.Call(b, method, value)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		/// <summary>
		/// Compares the whole name only; Unity also reads a name containing '/' as a path down the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			return StandIn.objects.FirstOrDefault(go => go && go.selfActive && go.name == name);
		}

		public static GameObject FindWithTag(string tag)
		{
			return StandIn.objects.FirstOrDefault(go => go && go.selfActive && go.tag == tag);
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		internal Component original;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public Animation animation { get { return go.animation; } }
		public override string name { get { return go.name; } set { go.name = value; } }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		/// <summary>
		/// Position is one plain field with no local space, so parenting moves nothing; Unity keeps
		/// the child's world position and works out its local one.
		/// </summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
			}
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value) return;
				enabledValue = value;
				EnabledChanged(value);
			}
		}

		internal virtual void EnabledChanged(bool value)
		{
			MonoBehaviour b = this as MonoBehaviour;
			if (b != null && b.awoken && go.selfActive) StandIn.Call(b, value ? "OnEnable" : "OnDisable", null);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		/// <summary>Runs the routine to its first yield now; the frame step resumes it.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Routine r = new Routine { owner = this, body = routine };
			StandIn.routines.Add(r);
			r.Advance();
			// The returned Coroutine carries nothing: a routine that yields it resumes next frame,
			// whereas Unity waits for the started routine to finish.
			return new Coroutine();
		}

		public void InvokeRepeating(string method, float delay, float rate)
		{
			StandIn.invokes.Add(new Repeat { owner = this, method = method, next = Time.time + delay, rate = rate });
		}

		public void CancelInvoke(string method)
		{
			StandIn.invokes.RemoveAll(i => i.owner == this && i.method == method);
		}
	}

	public class YieldInstruction { }
	public class Coroutine : YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Camera : Behaviour
	{
		/// <summary>The camera of the object tagged MainCamera, even while that camera is disabled.</summary>
		public static Camera main
		{
			get
			{
				// Unity instead counts only enabled cameras with the tag.
				GameObject go = GameObject.FindWithTag("MainCamera");
				return go ? go.GetComponent<Camera>() : null;
			}
		}

		// The renderer is not rebuilt: the camera that starts rendering is named instead.
		internal override void EnabledChanged(bool value)
		{
			if (value && !go.asset) Console.WriteLine("camera: " + name);
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }

	public class AudioClip : Object { }

	/// <summary>The speaker is not rebuilt: playing records the clip.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool isPlaying;

		/// <summary>
		/// isPlaying turns true with any clip and never turns false, as nothing plays; in Unity it
		/// goes false when a clip that does not loop ends or the source stops.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode = WrapMode.Once;
		internal List<AnimationEvent> events = new List<AnimationEvent>();

		public void AddEvent(AnimationEvent e) { events.Add(e); }
	}

	/// <summary>One clip plays at a time; its events reach the object and then its parents.</summary>
	public class Animation : Behaviour
	{
		Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		AnimationClip playing;
		float time;
		bool fresh;

		public void AddClip(AnimationClip clip, string newName)
		{
			clip.name = newName;
			clips[newName] = clip;
		}

		public bool Play(string animation)
		{
			clips.TryGetValue(animation, out playing);
			time = 0;
			fresh = true;
			return playing != null;
		}

		public void Stop() { playing = null; }

		public bool isPlaying { get { return playing != null; } }

		internal void Advance(float seconds)
		{
			AnimationClip clip = playing;
			if (clip == null) return;
			float before = fresh ? -1 : time;
			fresh = false;
			time += seconds;
			// Unity sends an animation event only to the scripts on the animated object; here it
			// goes on up through the parents.
			foreach (AnimationEvent e in clip.events)
				if (playing == clip && e.time > before && e.time <= time)
					go.SendMessageUpwards(e.functionName, null, SendMessageOptions.DontRequireReceiver);
			if (playing != clip || time < clip.length) return;
			if (clip.wrapMode != WrapMode.ClampForever) playing = null;
		}
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
	}

	/// <summary>Held as Euler angles: nothing here turns or renders.</summary>
	public struct Quaternion
	{
		public Vector3 eulerAngles { get; set; }
		public static Quaternion identity { get { return new Quaternion(); } }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale = 1;
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return StandIn.keys.Contains(key); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class Random
	{
		static System.Random source = new System.Random();

		public static int seed { set { source = new System.Random(value); } }

		public static float value { get { return (float)source.NextDouble(); } }

		/// <summary>Excludes max; gives min when the two are equal.</summary>
		public static int Range(int min, int max) { return max <= min ? min : source.Next(min, max); }

		public static float Range(float min, float max) { return min + (max - min) * value; }
	}

	public static class Mathf
	{
		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
		public static float InverseLerp(float a, float b, float v) { return a == b ? 0 : Clamp01((v - a) / (b - a)); }
		public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
	}

	public static class Resources
	{
		/// <summary>The asset the host placed at that path, else null.</summary>
		public static Object Load(string path)
		{
			Object found;
			return StandIn.assets.TryGetValue(path, out found) ? found : null;
		}
	}

	public static class Application
	{
		public static bool isEditor { get { return false; } }

		public static NetworkReachability internetReachability
		{
			get { return StandIn.Reachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		public static int loadedLevel { get; internal set; }

		/// <summary>As in the engine, the level changes at the end of the current frame.</summary>
		public static void LoadLevel(int index) { StandIn.pendingLevel = index; }

		/// <summary>
		/// Prints the address instead of opening it, where Unity hands it to the browser or store.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL (no browser here): " + url); }
	}

	/// <summary>Kept in a file, UNITY_PLAYERPREFS or PlayerPrefs.txt in the user's data folder.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
				return string.IsNullOrEmpty(path)
					? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HeroTime", "PlayerPrefs.txt")
					: path;
			}
		}

		static Dictionary<string, string> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					loadedFrom = path;
					values = new Dictionary<string, string>();
					if (File.Exists(path))
						foreach (string line in File.ReadAllLines(path))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
						}
				}
				return values;
			}
		}

		/// <summary>
		/// Every set writes the whole file at once; Unity holds changes in memory until Save or
		/// until the application quits.
		/// </summary>
		static void Set(string key, string value) { Values[key] = value; Save(); }

		static string Get(string key) { string v; return Values.TryGetValue(key, out v) ? v : null; }

		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
			File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static string GetString(string key) { return Get(key) ?? ""; }
	}
}
