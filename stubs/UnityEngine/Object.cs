// Stand-in for the Unity engine: objects that read as null once destroyed, GameObjects and their
// components, the transform hierarchy, and the messages that the engine sends to scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public string name;
		public HideFlags hideFlags;

		// As in Unity, a destroyed object compares equal to null while the reference stays.
		public static bool operator ==(Object a, Object b)
		{
			var aGone = (object)a == null || a.destroyed;
			var bGone = (object)b == null || b.destroyed;
			return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object obj) => obj != null;
		public override bool Equals(object other) => other is Object obj && this == obj;
		public override int GetHashCode() => base.GetHashCode();

		// Unity waits for the end of the frame; the stand-in destroys at once.
		public static void Destroy(Object obj) => DestroyImmediate(obj);

		public static void DestroyImmediate(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject gameObject)
			{
				foreach (var child in gameObject.transform.children.ToArray()) DestroyImmediate(child.gameObject);
				foreach (var component in gameObject.components.ToArray()) if (component != gameObject.transform) DestroyImmediate(component);
				gameObject.transform.SetParent(null, false);
				gameObject.transform.destroyed = true;
				GameObject.all.Remove(gameObject);
			}
			else if (obj is Component component)
			{
				if (component is Behaviour behaviour && behaviour.isActiveAndEnabled) Messages.Send(component, "OnDisable");
				Messages.Send(component, "OnDestroy");
				component.gameObject.components.Remove(component);
			}
			obj.destroyed = true;
		}

		public static T FindObjectOfType<T>() where T : Object => GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

		// Unity's serializer gives public array and List fields (and events) empty values.
		internal static T Deserialize<T>(T obj)
		{
			foreach (var field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				var type = field.FieldType;
				if (field.GetValue(obj) != null) continue;
				if (type.IsArray) field.SetValue(obj, Array.CreateInstance(type.GetElementType(), 0));
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || type == typeof(Events.UnityEvent)) field.SetValue(obj, Activator.CreateInstance(type));
			}
			return obj;
		}
	}

	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// Messages are methods of the script's class or its base classes, private ones too.
		internal static MethodInfo Find(Component target, string message)
		{
			var type = target.GetType();
			if (!(target is MonoBehaviour)) return null;
			if (!methods.TryGetValue((type, message), out var method))
			{
				for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				}
				methods[(type, message)] = method;
			}
			return method;
		}

		internal static void Send(Component target, string message, params object[] args) => Find(target, message)?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public int layer;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this, name = name };
			components.Add(transform);
			all.Add(this);
		}

		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
			}
			var component = Deserialize((Component)Activator.CreateInstance(type, true));
			component.gameObject = this;
			// The name is copied once here. In Unity a component's name is its GameObject's name,
			// so a later rename shows on both there but not in this stub.
			component.name = name;
			components.Add(component);
			// Only OnEnable is sent here. Unity sends Awake before OnEnable when a component is
			// added to an active GameObject.
			if (activeInHierarchy) Messages.Send(component, "OnEnable");
			return component;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		// Disabled components count; children whose GameObject is inactive do not.
		public T[] GetComponentsInChildren<T>() => InChildren<T>().ToArray();
		IEnumerable<T> InChildren<T>() => components.OfType<T>().Concat(transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => c.gameObject.InChildren<T>()));

		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			var wasActive = activeInHierarchy;
			activeSelf = value;
			// Only OnEnable or OnDisable is broadcast. Unity also sends Awake to components the
			// first time their GameObject becomes active.
			if (wasActive != activeInHierarchy) Broadcast(value ? "OnEnable" : "OnDisable");
		}

		void Broadcast(string message)
		{
			foreach (var behaviour in components.OfType<Behaviour>().ToArray()) if (behaviour.enabled) Messages.Send(behaviour, message);
			foreach (var child in transform.children.ToArray()) if (child.gameObject.activeSelf) child.gameObject.Broadcast(message);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (gameObject.activeInHierarchy) Messages.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}

		public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => Deserialize(Activator.CreateInstance<T>());
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent => parentTransform;

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.TransformPoint(localPosition);
			set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parent == null ? local : parent.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 point) => TransformVector(point) + position;
		public Vector3 InverseTransformPoint(Vector3 point) => InverseTransformVector(point - position);
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

		public Vector3 TransformVector(Vector3 vector)
		{
			var v = localRotation * Vector3.Scale(localScale, vector);
			return parent == null ? v : parent.TransformVector(v);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			var v = Quaternion.Inverse(localRotation) * (parent == null ? vector : parent.InverseTransformVector(vector));
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		public void SetParent(Transform newParent) => SetParent(newParent, true);

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			var oldPosition = position;
			var oldRotation = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			// Only position and rotation are kept here. Unity also adjusts localScale so that
			// world scale stays the same under a scaled parent.
			if (worldPositionStays)
			{
				position = oldPosition;
				rotation = oldRotation;
			}
		}

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}
}
