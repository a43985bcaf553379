// Stand-in for the game engine's renderers, materials, lights, particles, animation and sound.
// Nothing is drawn or heard: each keeps the state the scripts set and read, animations and
// sounds run for their length in time, and each sound start is reported. Written from the calls
// in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
	}

	public class Texture : Object
	{
	}

	public class Sprite : Object
	{
	}

	/// <summary>
	/// Colours, floats and textures kept by property name.
	/// </summary>
	public class Material : Object
	{
		readonly Dictionary<string, Color> colours = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public void SetColor(string property, Color value) { colours[property] = value; }
		public Color GetColor(string property) { return colours.TryGetValue(property, out var c) ? c : Color.black; }
		public void SetFloat(string property, float value) { floats[property] = value; }
		public float GetFloat(string property) { return floats.TryGetValue(property, out var f) ? f : 0f; }
		public void SetTexture(string property, Texture value) { textures[property] = value; }
		public Texture GetTexture(string property) { return textures.TryGetValue(property, out var t) ? t : null; }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class ParticleSystem : Component
	{
		public float startLifetime = 1f;
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }

		public void Play() { isPlaying = true; isPaused = false; }
		public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
		public void Stop() { isPlaying = false; isPaused = false; }
		public void Clear() { }
	}

	[Serializable]
	public class AnimationState
	{
		public string name;
		public float length;
		public float time;
		public float speed = 1f;
		internal bool playing;
	}

	/// <summary>
	/// Named states with a length each. A playing state's time moves on with game time times its
	/// speed while the component is enabled; past its length it stops and rewinds.
	/// </summary>
	public class Animation : Behaviour
	{
		public List<AnimationState> states = new List<AnimationState>();

		/// <summary>
		/// Host side: adds a state, the first one added being the default.
		/// </summary>
		public AnimationState addState(string stateName, float length)
		{
			var state = new AnimationState { name = stateName, length = length };
			states.Add(state);
			return state;
		}

		public AnimationState this[string stateName]
		{
			get { return states.Find(s => s.name == stateName); }
		}

		public bool isPlaying { get { return states.Exists(s => s.playing); } }

		public bool IsPlaying(string stateName)
		{
			var s = this[stateName];
			return s != null && s.playing;
		}

		public bool Play()
		{
			return states.Count > 0 && Play(states[0].name);
		}

		/// <summary>
		/// Starts the state from its current time and stops the others.
		/// </summary>
		public bool Play(string stateName)
		{
			var state = this[stateName];
			if (state == null)
				return false;
			foreach (var s in states)
				if (s != state && s.playing)
				{
					s.playing = false;
					s.time = 0f;
				}
			state.playing = true;
			return true;
		}

		public void Stop()
		{
			foreach (var s in states)
			{
				s.playing = false;
				s.time = 0f;
			}
		}

		internal void advance(float dt)
		{
			if (!enabled)
				return;
			foreach (var s in states)
				if (s.playing)
				{
					s.time += dt * s.speed;
					if (s.time >= s.length)
					{
						s.playing = false;
						s.time = 0f;
					}
				}
		}
	}

	public class AnimationClip : Object
	{
		public bool curvesCleared;

		public void ClearCurves()
		{
			curvesCleared = true;
		}
	}

	/// <summary>
	/// Triggers are taken on the next update while the animator is enabled and running. A trigger
	/// the host tied to an animation event calls that method by name on the animator's object once
	/// its delay has run, in game time times speed.
	/// </summary>
	public class Animator : Behaviour
	{
		public float speed = 1f;
		readonly HashSet<string> triggers = new HashSet<string>();
		readonly Dictionary<string, (string method, float delay)> events = new Dictionary<string, (string, float)>();
		readonly List<(string method, float left)> pending = new List<(string, float)>();

		/// <summary>
		/// Host side: the clip that a trigger starts calls method after delay seconds.
		/// </summary>
		public void addEvent(string trigger, string method, float delay)
		{
			events[trigger] = (method, delay);
		}

		public void SetTrigger(string trigger) { triggers.Add(trigger); }
		public void ResetTrigger(string trigger) { triggers.Remove(trigger); }
		public bool GetBool(string parameter) { return triggers.Contains(parameter); }

		internal void advance(float dt)
		{
			if (!enabled || speed <= 0f)
				return;
			foreach (var t in triggers)
				if (events.TryGetValue(t, out var e))
					pending.Add((e.method, e.delay));
			triggers.Clear();
			for (int i = 0; i < pending.Count; i++)
			{
				float left = pending[i].left - dt * speed;
				pending[i] = (pending[i].method, left);
			}
			foreach (var p in pending.FindAll(p => p.left <= 0f))
			{
				pending.Remove(p);
				EngineHost.sendMessage(gameObject, p.method);
			}
		}
	}

	public class AudioClip : Object
	{
		public float length;

		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	/// <summary>
	/// Plays nothing, but a clip counts as playing until its length has passed at its pitch, and
	/// each start from rest is reported.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		float played;
		bool paused;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			if (clip == null)
				return;
			if (!paused)
			{
				played = 0f;
				EngineHost.report("sound " + clip.name);
			}
			paused = false;
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
			paused = false;
			played = 0f;
		}

		public void Pause()
		{
			if (isPlaying)
			{
				isPlaying = false;
				paused = true;
			}
		}

		public void UnPause()
		{
			if (paused)
				Play();
		}

		internal void advance(float dt)
		{
			if (!isPlaying)
				return;
			played += dt * Math.Abs(pitch);
			if (played >= clip.length)
				Stop();
		}
	}
}
