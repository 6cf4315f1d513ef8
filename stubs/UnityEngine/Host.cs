// Stand-in for Unity's player loop and scene loading (UnityEngine): it runs the scripts' life cycle
// (Awake, OnEnable, Start, FixedUpdate, Update, OnDisable, OnDestroy), their coroutines, the 2D physics
// step, animators, audio time and delayed destroys, frame by frame, and builds scenes from the builders
// that the program hosting the game registers, since Unity's scene files cannot be loaded here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
		static readonly List<GameObject> pendingActivation = new List<GameObject>();
		static int suspended;
		static double fixedTime;
		static string pendingScene;

		/// <summary>True once Application.Quit has been called.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>The last address given to Application.OpenURL.</summary>
		public static string OpenedURL { get; internal set; }

		/// <summary>Script errors, also written to standard error as Unity's player log would.</summary>
		public static readonly List<string> Errors = new List<string>();

		/// <summary>Registers the code that builds the scene of that name.</summary>
		public static void RegisterScene(string name, Action build) => builders[name] = build;

		/// <summary>Loads the scene of that name now, as Unity does on start.</summary>
		public static void LoadScene(string name)
		{
			pendingScene = name;
			LoadPendingScene();
		}

		/// <summary>Forgets every object, input, time and quit request, for a fresh start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				DestroyNow(go, true);
			objects.Clear();
			components.Clear();
			startQueue.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			pendingActivation.Clear();
			Physics2D.Reset();
			Input.Reset();
			Time.Reset();
			fixedTime = 0;
			pendingScene = null;
			QuitRequested = false;
			OpenedURL = null;
			Errors.Clear();
		}

		/// <summary>Keeps this object out of the scene as an asset (a prefab) that Instantiate clones.</summary>
		public static GameObject MakePrefab(GameObject root)
		{
			root.isAsset = true;
			foreach (Transform child in root.transform.children)
				MakePrefab(child.gameObject);
			pendingActivation.Remove(root);
			return root;
		}

		/// <summary>Presses (true) or releases (false) a named button.</summary>
		public static void SetButton(string name, bool down) => Input.buttons[name] = down;

		/// <summary>Sets the value of a named axis.</summary>
		public static void SetAxis(string name, float value) => Input.axes[name] = value;

		/// <summary>Runs frames of the given unscaled length for that many seconds.</summary>
		public static void Run(float seconds, float frame = 1f / 60f)
		{
			for (float t = 0f; t < seconds - 1e-4f && !QuitRequested; t += frame)
				Frame(frame);
		}

		/// <summary>Runs one frame of the given unscaled length.</summary>
		public static void Frame(float unscaledDeltaTime = 1f / 60f)
		{
			Time.BeginFrame(unscaledDeltaTime);
			RunStarts();
			fixedTime += Time.deltaTime;
			// At most 16 fixed steps run per frame, and any time left over carries into the next
			// frame. Unity instead limits a frame's time through Time.maximumDeltaTime.
			for (int steps = 0; fixedTime >= Time.fixedDeltaTime && steps < 16; steps++)
			{
				fixedTime -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				foreach (MonoBehaviour mb in Running())
					Send(mb, "FixedUpdate");
				Physics2D.Step(Time.fixedDeltaTime);
				Time.inFixedStep = false;
				RunStarts();
			}
			foreach (MonoBehaviour mb in Running())
				Send(mb, "Update");
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && co.steppedFrame < Time.frameCount && Ready(co))
					Step(co);
			coroutines.RemoveAll(c => c.done);
			foreach (Component c in components.ToArray())
			{
				if (c.destroyed || !c.gameObject.activeInHierarchy)
					continue;
				if (c is Animator animator && animator.enabled)
					animator.Update(Time.deltaTime);
				else if (c is AudioSource audio)
					audio.Advance(Time.unscaledDeltaTime);
			}
			foreach (var entry in destroyQueue.ToArray())
			{
				if (entry.at <= Time.timeAsDouble)
				{
					destroyQueue.Remove(entry);
					if (entry.obj is GameObject go)
						DestroyNow(go, true);
					else if (entry.obj is Component comp && !comp.destroyed)
						DestroyComponent(comp);
				}
			}
			Input.EndFrame();
			LoadPendingScene();
		}

		static IEnumerable<MonoBehaviour> Running()
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
					yield return mb;
		}

		internal static void SceneLoad(string name) => pendingScene = name;

		static void LoadPendingScene()
		{
			if (pendingScene == null)
				return;
			string name = pendingScene;
			pendingScene = null;
			// Every root object that isn't a prefab is destroyed. Nothing survives the load the
			// way Unity keeps objects marked with DontDestroyOnLoad.
			foreach (GameObject go in objects.ToArray())
				if (!go.isAsset && go.transform.parent == null)
					DestroyNow(go, true);
			destroyQueue.Clear();
			suspended++;
			// A name with no registered builder throws KeyNotFoundException out of the load,
			// whereas Unity logs an error and keeps the current scene.
			try { builders[name](); }
			finally { suspended--; }
			foreach (GameObject go in pendingActivation.ToArray())
				if (!go.destroyed && !go.isAsset && go.activeInHierarchy)
					Activate(go, false);
			pendingActivation.Clear();
		}

		internal static void Created(GameObject go)
		{
			objects.Add(go);
			if (suspended > 0)
				pendingActivation.Add(go);
		}

		internal static void Added(Component c)
		{
			components.Add(c);
			if (suspended == 0 && !c.gameObject.isAsset && c.gameObject.activeInHierarchy)
				Wake(c);
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (suspended > 0 || go.isAsset)
				return;
			if (nowActive)
				Activate(go, true);
			else
				Deactivate(go);
		}

		static void Activate(GameObject go, bool children)
		{
			foreach (Component c in go.components.ToArray())
				if (go.activeInHierarchy)
					Wake(c);
			if (children)
				foreach (Transform child in go.transform.children.ToArray())
					if (child.gameObject.activeInHierarchy)
						Activate(child.gameObject, true);
		}

		static void Wake(Component c)
		{
			if (c is AudioSource audio && audio.playOnAwake && audio.clip != null)
				audio.Play();
			if (!(c is MonoBehaviour mb) || mb.destroyed)
				return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && mb.gameObject.activeInHierarchy)
			{
				Send(mb, "OnEnable");
				QueueStart(mb);
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb))
					continue;
				if (mb.awoken && mb.enabled)
					Send(mb, "OnDisable");
				StopCoroutines(mb);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					Deactivate(child.gameObject);
		}

		internal static void QueueStart(MonoBehaviour mb)
		{
			if (!mb.started && !startQueue.Contains(mb))
				startQueue.Add(mb);
		}

		static void RunStarts()
		{
			while (startQueue.Count > 0)
			{
				MonoBehaviour mb = startQueue[0];
				startQueue.RemoveAt(0);
				if (mb.destroyed || mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy)
					continue;
				mb.started = true;
				if (Send(mb, "Start") is IEnumerator routine)
					StartCoroutine(mb, routine);
			}
		}

		/// <summary>Calls the message of that name on the script, if its class or a base class has one.</summary>
		internal static object Send(MonoBehaviour mb, string message, params object[] args)
		{
			MethodInfo method = FindMessage(mb.GetType(), message);
			if (method == null || method.GetParameters().Length != args.Length)
				return null;
			try
			{
				return method.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				LogError(mb, e.InnerException);
				return null;
			}
		}

		static MethodInfo FindMessage(Type type, string name)
		{
			if (messages.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == name)
						found = m;
			return messages[(type, name)] = found;
		}

		static void LogError(Object context, Exception e)
		{
			string text = context?.name + ": " + e;
			Errors.Add(text);
			Console.Error.WriteLine(text);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)owner)
					co.done = true;
		}

		static bool Ready(Coroutine co)
		{
			switch (co.waitingFor)
			{
				case WaitForSeconds _: return Time.timeAsDouble >= co.resumeAt;
				case WaitForSecondsRealtime _: return Time.unscaledTimeAsDouble >= co.resumeAt;
				case Coroutine other: return other.done;
				// Any other yielded value resumes in the next frame's coroutine pass. This
				// includes null, WaitForEndOfFrame, WaitForFixedUpdate and a
				// CustomYieldInstruction. Unity resumes the fixed-update and end-of-frame waits at
				// those points and polls keepWaiting before it resumes a custom instruction.
				default: return true;
			}
		}

		static void Step(Coroutine co)
		{
			co.steppedFrame = Time.frameCount;
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				LogError(co.owner, e);
				more = false;
			}
			if (!more || co.owner.destroyed)
			{
				co.done = true;
				return;
			}
			co.waitingFor = co.routine.Current;
			if (co.waitingFor is WaitForSeconds wait)
				co.resumeAt = Time.timeAsDouble + wait.seconds;
			else if (co.waitingFor is WaitForSecondsRealtime real)
				co.resumeAt = Time.unscaledTimeAsDouble + real.seconds;
			else if (co.waitingFor is IEnumerator nested)
				co.waitingFor = StartCoroutine(co.owner, nested);
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj != null)
				destroyQueue.Add((obj, Time.timeAsDouble + t));
		}

		static void DestroyNow(GameObject go, bool messages)
		{
			if (go.destroyed)
				return;
			foreach (Transform child in go.transform.children.ToArray())
				DestroyNow(child.gameObject, messages);
			bool active = go.activeInHierarchy;
			foreach (Component c in go.components.ToArray())
			{
				if (messages && c is MonoBehaviour mb && mb.awoken)
				{
					if (active && mb.enabled)
						Send(mb, "OnDisable");
					Send(mb, "OnDestroy");
				}
				DestroyComponent(c);
			}
			go.transform.parent?.children.Remove(go.transform);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
				StopCoroutines(mb);
			c.destroyed = true;
			components.Remove(c);
			if (!(c is Transform))
				c.gameObject.components.Remove(c);
		}

		internal static List<Component> FindAll(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c) && !c.gameObject.isAsset && c.gameObject.activeInHierarchy)
					found.Add(c);
			return found;
		}

		/// <summary>Clones an object's tree with its components' fields; references inside the tree point into the clone.</summary>
		internal static T Instantiate<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject source = original is Component comp ? comp.gameObject : (GameObject)(Object)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			suspended++;
			GameObject clone;
			try
			{
				clone = CloneTree(source, parent, map);
				clone.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Component c)
						CopyFields(c, (Component)pair.Value, map);
				if (place)
				{
					clone.transform.position = position;
					clone.transform.rotation = rotation;
				}
			}
			finally
			{
				suspended--;
			}
			if (suspended == 0)
			{
				foreach (Object o in map.Values)
					if (o is GameObject go)
						pendingActivation.Remove(go);
				if (clone.activeInHierarchy)
					Activate(clone, true);
			}
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
			map[source] = go;
			if (source.transform is RectTransform)
				go.transform.ToRect();
			go.transform.SetParent(parent, false);
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour b)
				((Behaviour)to).enabled = b.enabled;
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Host).Assembly;
				// For a game script, only public fields are copied, and readonly ones keep what
				// the clone's constructor gave them. Unity copies serialized fields instead, so a
				// private [SerializeField] field keeps its constructor value here. A public
				// [NonSerialized] field, a dictionary or a delegate is copied here, though Unity
				// leaves it at its default.
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if ((engine || f.IsPublic) && !f.IsInitOnly && !(from is Transform && f.Name == "parentTransform"))
						f.SetValue(to, Remap(f.GetValue(from), map));
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
					copy.Add(Remap(item, map));
				return copy;
			}
			if (value is ICollection && value.GetType().IsGenericType)
				return Activator.CreateInstance(value.GetType(), value);
			return value;
		}
	}
}
