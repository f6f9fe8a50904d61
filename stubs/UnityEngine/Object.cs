// Stand-in for Unity's object model: Object, GameObject, Transform, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string m_name = "";
		internal bool m_destroyed;

		/// <summary>A component shares the name of its game object, as in Unity.</summary>
		public string name
		{
			get => this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name;
			set { if (this is Component c && c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
		}

		/// <summary>Immediate: the object compares equal to null at once.</summary>
		public static void Destroy(Object obj)
		{
			if ((object)obj == null || obj.m_destroyed) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Transform t) Destroy(t.gameObject);
			else if (obj is Component c) { c.m_gameObject.m_components.Remove(c); c.m_destroyed = true; }
			else obj.m_destroyed = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (GameObject root in Engine.s_roots.ToArray())
				if (root.m_activeSelf) root.Collect(list, false);
			return list.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if (original is GameObject go) return go.CloneTree(null) as T;
			if (original is Component c)
			{
				GameObject clone = c.m_gameObject.CloneTree(null);
				return clone.m_components[c.m_gameObject.m_components.IndexOf(c)] as T;
			}
			return original;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = (object)a == null || a.m_destroyed, bn = (object)b == null || b.m_destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Engine.s_roots.Add(this);
		}

		public Transform transform => (Transform)m_components[0];
		public int layer { get; set; }
		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy => m_activeSelf && !m_destroyed && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);
		public GameObject gameObject => this;

		public void SetActive(bool value) => m_activeSelf = value;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is TextMesh && GetComponent<MeshRenderer>() == null) AddComponent<MeshRenderer>();
			if (c is ParticleSystem && GetComponent<Renderer>() == null) AddComponent<ParticleSystemRenderer>();
			if (c is MonoBehaviour mb) Engine.Register(mb);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => m_components.Find(c => type.IsInstanceOfType(c));
		public T GetComponentInChildren<T>() { T[] all = GetComponentsInChildren<T>(); return all.Length > 0 ? all[0] : default; }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(list, includeInactive);
			return list.ToArray();
		}

		/// <summary>Adds the components of type T of this object and its children, depth first.</summary>
		internal void Collect<T>(List<T> list, bool includeInactive)
		{
			foreach (Component c in m_components) if (c is T t) list.Add(t);
			foreach (Transform child in transform.m_children)
				if (includeInactive || child.gameObject.m_activeSelf) child.gameObject.Collect(list, includeInactive);
		}

		/// <summary>Active objects only; a path "a/b" walks down from a root.</summary>
		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject root in Engine.s_roots)
			{
				Transform t = root.name == path[0] ? root.transform : null;
				for (int i = 1; i < path.Length && t != null; i++) t = t.Find(path[i]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			if (path.Length == 1)
				foreach (GameObject root in Engine.s_roots)
				{
					GameObject found = FindActive(root, name);
					if (found != null) return found;
				}
			return null;
		}
		static GameObject FindActive(GameObject go, string name)
		{
			if (!go.m_activeSelf) return null;
			if (go.name == name) return go;
			foreach (Transform child in go.transform.m_children)
			{
				GameObject found = FindActive(child.gameObject, name);
				if (found != null) return found;
			}
			return null;
		}

		internal void DestroyTree()
		{
			foreach (Transform child in transform.m_children.ToArray()) child.gameObject.DestroyTree();
			transform.parent = null;
			Engine.s_roots.Remove(this);
			foreach (Component c in m_components) c.m_destroyed = true;
			m_destroyed = true;
		}

		/// <summary>Copies this object, its components (field by field) and its children.</summary>
		internal GameObject CloneTree(Transform parent)
		{
			var clone = new GameObject(parent == null ? name + "(Clone)" : name) { layer = layer, m_activeSelf = m_activeSelf };
			Transform t = clone.transform;
			t.parent = parent;
			t.m_localPosition = transform.m_localPosition;
			t.localScale = transform.localScale;
			t.localRotation = transform.localRotation;
			foreach (Component c in m_components)
			{
				if (c is Transform) continue;
				Component copy = c.Clone();
				copy.m_gameObject = clone;
				clone.m_components.Add(copy);
				if (copy is MonoBehaviour mb) Engine.Register(mb);
			}
			foreach (Transform child in transform.m_children) child.gameObject.CloneTree(t);
			return clone;
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject.transform;
		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
		internal virtual Component Clone() => (Component)MemberwiseClone();
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled => enabled && m_gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started;

		/// <summary>Runs the routine up to its first yield now, then once a frame after Update.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { m_owner = this, m_routine = routine };
			Engine.s_coroutines.Add(co);
			co.Step();
			return co;
		}
	}

	/// <summary>A running routine; yielding one waits until it has finished.</summary>
	public sealed class Coroutine
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal Coroutine m_waitFor;
		internal bool m_done;
		internal int m_lastFrame = -1;

		internal void Step()
		{
			m_lastFrame = Time.frameCount;
			if (m_waitFor != null && !m_waitFor.m_done) return;
			m_waitFor = null;
			try { if (m_owner == null || !m_routine.MoveNext()) { m_done = true; return; } }
			catch (Exception e) { m_done = true; Debug.LogException(e); return; }
			object current = m_routine.Current;
			if (current is Coroutine co) m_waitFor = co;
			else if (current is IEnumerator nested) m_waitFor = m_owner.StartCoroutine(nested);
		}
	}

	public sealed class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;

		public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
		public Vector3 position
		{
			get => m_parent == null ? m_localPosition : m_parent.position + m_localPosition;
			set => m_localPosition = m_parent == null ? value : value - m_parent.position;
		}
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 eulerAngles
		{
			get => new Vector3(localRotation.x, localRotation.y, localRotation.z);
			set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
		}

		/// <summary>Keeps the world position, as Unity does.</summary>
		public Transform parent
		{
			get => m_parent;
			set
			{
				Vector3 world = position;
				if (m_parent != null) m_parent.m_children.Remove(this);
				else Engine.s_roots.Remove(gameObject);
				m_parent = value;
				if (value != null) value.m_children.Add(this);
				else if (!gameObject.m_destroyed) Engine.s_roots.Add(gameObject);
				position = world;
			}
		}
		public void SetParent(Transform p) => parent = p;
		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];

		/// <summary>Direct children by name; "a/b" walks down.</summary>
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.m_children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
	}
}
