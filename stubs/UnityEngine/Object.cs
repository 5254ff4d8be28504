// Stand-in for the Unity engine: objects, game objects and components.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661
namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		private string _name;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		// A destroyed object compares equal to null, as Unity's objects do.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed;
			bool bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Destruction here is immediate: the object compares equal to null and drops out of the
		/// frame loop at once, while Unity defers it to the end of the current frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is GameObject go)
			{
				go.transform.SetParent(null);
				go.DestroyTree();
			}
			else if (obj is not null)
			{
				obj.destroyed = true;
			}
		}

		/// <summary>
		/// Copies an object with its children and components; references inside the copied tree
		/// point at the copies. The copy is at the scene's root, so a prefab's copy runs.
		/// </summary>
		public static GameObject Instantiate(GameObject original)
		{
			var map = new Dictionary<Object, Object>();
			// The root copy keeps the original's name; Unity's Instantiate appends (Clone) to it.
			GameObject copy = original.Clone(null, map);
			copy.transform.position = original.transform.position;
			copy.transform.rotation = original.transform.rotation;
			foreach (Component c in map.Values.OfType<Component>())
			{
				for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
				{
					foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped))
						{
							f.SetValue(c, mapped);
						}
					}
				}
			}
			Engine.Awaken(copy);
			return copy;
		}
	}

	public sealed class GameObject: Object
	{
		internal readonly List<Component> components = new List<Component>();
		public string tag = "Untagged";

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			this.transform = new Transform { gameObject = this };
			this.components.Add(this.transform);
			Engine.objects.Add(this);
		}

		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;

		public bool activeInHierarchy
		{
			get { return activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			this.activeSelf = value;
			Engine.Awaken(this);
		}

		public T AddComponent<T>() where T: Component, new()
		{
			var c = new T { gameObject = this };
			this.components.Add(c);
			Engine.Awaken(this);
			return c;
		}

		public T GetComponentInChildren<T>() where T: Component
		{
			return GetComponentsInChildren<T>(false).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T: Component
		{
			if (destroyed || (!includeInactive && !activeInHierarchy))
			{
				return new T[0];
			}
			return components.OfType<T>().Where(c => !c.destroyed)
				.Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive)))
				.ToArray();
		}

		internal GameObject Clone(Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
			map[this] = copy;
			copy.transform.parent = parent;
			parent?.children.Add(copy.transform);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			foreach (Component c in components.Skip(1))
			{
				Component cc = c.Copy(copy);
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.Clone(copy.transform, map);
			}
			return copy;
		}

		internal void DestroyTree()
		{
			destroyed = true;
			Engine.objects.Remove(this);
			components.ForEach(c => c.destroyed = true);
			transform.children.ForEach(t => t.gameObject.DestroyTree());
		}
	}

	public class Component: Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public bool CompareTag(string tag)
		{
			return gameObject.tag == tag;
		}

		public T GetComponentInChildren<T>() where T: Component
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T: Component
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		internal virtual Component Copy(GameObject owner)
		{
			// MemberwiseClone copies every field, private ones too, and leaves arrays and lists
			// shared with the original; Unity's Instantiate copies only serialized fields and
			// gives the copy its own arrays and lists.
			var c = (Component)MemberwiseClone();
			c.gameObject = owner;
			return c;
		}
	}

	public class Behaviour: Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour: Behaviour
	{
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.StopCoroutine(routine);
		}

		internal override Component Copy(GameObject owner)
		{
			var c = (MonoBehaviour)base.Copy(owner);
			c.awoken = c.started = false;
			return c;
		}
	}

	public class Transform: Component
	{
		internal Transform parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		internal Quaternion localRotation = Quaternion.identity;

		public Vector3 position
		{
			get { return parent is null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation
		{
			get { return parent is null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		// Keeps the world position and rotation, as Unity's SetParent does by default.
		public void SetParent(Transform newParent)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
			position = pos;
			rotation = rot;
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
		}
	}
}
