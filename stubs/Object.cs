// Stand-in for the game engine's object model: objects, game objects, components and the
// script base class. Written from the calls in src/; it keeps plain state and clones and destroys
// objects the way the scripts expect, with no renderer behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Mimics the engine's object model. A destroyed object compares equal to null and converts to
	/// false. Instantiate deep-copies a game object's tree and points references inside that tree
	/// at the clones. Destroy queues an object for the host to remove later. A game object holds
	/// its components in a list, and the first entry is its transform.
	/// </summary>
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		string objectName = string.Empty;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool isNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			if (isNull(a) || isNull(b))
				return isNull(a) && isNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !isNull(o);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Clones the original's whole object tree with its components and field values; references
		/// inside the tree point at the clones. The clone's scripts get Awake at once.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original is Component c ? c.gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = cloneTree(source, null, map);
			foreach (var pair in map)
				if (pair.Key is Component from)
					copyFields(from, (Component)pair.Value, map);
			copy.transform.localPosition = position;
			copy.transform.localRotation = rotation;
			foreach (var pair in map)
				if (pair.Value is MonoBehaviour script)
					EngineHost.awake(script);
			return map[original];
		}

		static GameObject cloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name + (parent == null ? "(Clone)" : string.Empty), source.components[0].GetType());
			copy.layer = source.layer;
			copy.activeSelf = source.activeSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			for (int i = 1; i < source.components.Count; i++)
			{
				var from = source.components[i];
				var to = (Component)Activator.CreateInstance(from.GetType(), true);
				copy.attach(to);
				map[from] = to;
			}
			if (parent != null)
				copy.transform.SetParent(parent, false);
			foreach (Transform child in source.transform.children)
				cloneTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static void copyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly)
						continue;
					// Private fields of script types are never copied, so in a clone they keep the
					// values their field initializers give. Unity also copies private fields
					// marked SerializeField.
					if (!engineType && !f.IsPublic)
						continue;
					f.SetValue(to, cloneValue(f.GetValue(from), map));
				}
			}
		}

		static object cloneValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null || value is string || value.GetType().IsValueType)
				return value;
			if (value is Object o)
				return map.TryGetValue(o, out var mapped) ? mapped : o;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(cloneValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
					copy.Add(cloneValue(item, map));
				return copy;
			}
			if (value.GetType().IsSerializable && !(value is Delegate))
			{
				object copy = RuntimeHelpers.GetUninitializedObject(value.GetType());
				foreach (var f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(copy, cloneValue(f.GetValue(value), map));
				return copy;
			}
			return value;
		}

		/// <summary>
		/// Removes the object at the end of the frame; a game object takes its children and
		/// components with it.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (!isNull(obj))
				EngineHost.pendingDestroy.Add(obj);
		}

		internal virtual void destroyNow()
		{
			destroyed = true;
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : Attribute
	{
		public readonly float height;

		public SpaceAttribute(float height)
		{
			this.height = height;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public int layer;
		public bool activeSelf { get; internal set; } = true;

		/// <summary>
		/// A new object joins the scene at once with a Transform, or a RectTransform when one is
		/// named, as its first component.
		/// </summary>
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			bool rect = Array.IndexOf(types, typeof(RectTransform)) >= 0;
			attach(rect ? new RectTransform() : new Transform());
			foreach (Type t in types)
				if (t != typeof(RectTransform) && t != typeof(Transform))
					attach((Component)Activator.CreateInstance(t, true));
			EngineHost.objects.Add(this);
		}

		public GameObject() : this("New Game Object")
		{
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public GameObject gameObject { get { return this; } }

		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			// Only the flag changes here. Unity also calls OnEnable or OnDisable on the scripts
			// whose active state changes.
			activeSelf = value;
		}

		internal void attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			var c = (T)Activator.CreateInstance(typeof(T), true);
			attach(c);
			if (c is MonoBehaviour script && EngineHost.started)
				EngineHost.awake(script);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T found && !c.destroyed)
					return found;
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			var found = new List<T>();
			collect(found);
			return found.ToArray();
		}

		void collect<T>(List<T> found)
		{
			if (!activeInHierarchy)
				return;
			foreach (var c in components)
				if (c is T item && !c.destroyed)
					found.Add(item);
			foreach (Transform child in transform.children)
				child.gameObject.collect(found);
		}

		internal override void destroyNow()
		{
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.destroyNow();
			foreach (var c in components)
				c.destroyNow();
			if (transform.parent != null)
				transform.parent.children.Remove(transform);
			EngineHost.objects.Remove(this);
			base.destroyNow();
		}
	}

	public class Component : Object
	{
		[NonSerialized] GameObject owner;

		public GameObject gameObject { get { return owner; } internal set { owner = value; } }

		public Transform transform { get { return owner.transform; } }

		public override string name { get { return owner.name; } set { owner.name = value; } }

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	/// <summary>
	/// Scripts derive from this. The host calls their Awake, FixedUpdate, Update, LateUpdate and
	/// event methods by name, private or not.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
	}
}
