// Stand-in for Unity's rendering, animation and audio components (UnityEngine, UnityEngine.Audio,
// UnityEngine.PostProcessing). Nothing is drawn or heard: renderers know whether a camera sees them,
// animators keep their parameters and states, audio sources keep their play time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

	public class Sprite : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Vector2 mainTextureScale = new Vector2(1f, 1f);
		public Vector2 mainTextureOffset;

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.white;
	}

	public class Renderer : Component
	{
		Material rendererMaterial;

		public bool enabled = true;
		public int sortingOrder;

		public Material material { get => rendererMaterial ??= new Material(); set => rendererMaterial = value; }

		/// <summary>Whether an enabled orthographic camera has it in view.</summary>
		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy)
					return false;
				// Only the transform's position is tested, against each enabled camera's
				// orthographic extent even for a perspective camera. Unity tests the renderer's
				// bounds, so a sprite whose centre lies just outside the view counts as unseen
				// here but as visible in Unity.
				Vector3 p = transform.position;
				foreach (Camera cam in Object.FindObjectsOfType<Camera>())
				{
					Vector3 c = cam.transform.position;
					float halfHeight = cam.orthographicSize, halfWidth = halfHeight * cam.aspect;
					if (cam.enabled && (cam.cullingMask & 1 << gameObject.layer) != 0 &&
						Math.Abs(p.x - c.x) <= halfWidth && Math.Abs(p.y - c.y) <= halfHeight)
						return true;
				}
				return false;
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Vector2 size;
		public bool flipY;
	}

	public class Camera : Behaviour
	{
		float? fixedAspect;

		public float orthographicSize = 5f;
		public Color backgroundColor;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		public float aspect { get => fixedAspect ?? (float)Screen.width / Screen.height; set => fixedAspect = value; }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		/// <summary>
		/// Both arguments are ignored: child systems keep playing, unlike Unity, which stops them
		/// when withChildren is true.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { isPlaying = false; }
	}

	public struct AnimatorStateInfo
	{
		internal string state;

		public bool IsName(string name) => state == name;
	}

	public abstract class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>
	/// Keeps parameters and a current state. The host plays the animator controller's part: it attaches the
	/// StateMachineBehaviours and the transitions (a state and the condition that enters it), which Update follows.
	/// </summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public AnimatorCullingMode cullingMode;
		public string currentState = "Idle";
		public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		public List<(string state, Func<Animator, bool> when)> transitions = new List<(string, Func<Animator, bool>)>();

		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
		/// <summary>
		/// A trigger stays set until ResetTrigger, unlike Unity, which clears it when a transition
		/// consumes it.
		/// </summary>
		public void SetTrigger(string name) { bools[name] = true; }
		public void ResetTrigger(string name) { bools[name] = false; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;

		public void Update(float deltaTime)
		{
			foreach (var transition in transitions.ToArray())
				if (transition.state != currentState && transition.when(this))
				{
					Play(transition.state);
					break;
				}
		}

		public void Play(string stateName)
		{
			foreach (StateMachineBehaviour b in behaviours.ToArray())
				b.OnStateExit(this, new AnimatorStateInfo { state = currentState }, 0);
			currentState = stateName;
			foreach (StateMachineBehaviour b in behaviours.ToArray())
				b.OnStateEnter(this, new AnimatorStateInfo { state = currentState }, 0);
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>A silent clip of that many samples.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	public class AudioSource : Behaviour
	{
		float sourceVolume = 1f;

		public AudioClip clip;
		public float time;
		public float volume { get => sourceVolume; set => sourceVolume = Mathf.Clamp01(value); }
		public bool loop;
		public bool playOnAwake = true;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		public bool isPlaying { get; private set; }
		public AudioClip lastOneShot { get; private set; }

		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; time = 0f; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { lastOneShot = clip; }

		/// <summary>Play time runs on unscaled time; it wraps when looping, and the source stops at the clip's end.</summary>
		internal void Advance(float dt)
		{
			if (!isPlaying || !enabled)
				return;
			time += dt;
			if (time >= clip.length)
			{
				if (loop && clip.length > 0f)
					time %= clip.length;
				else
					Stop();
			}
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		/// <summary>
		/// Any name is accepted and reported as set. Unity returns false for a parameter the mixer
		/// doesn't expose.
		/// </summary>
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
	}
}

namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour { }
}
