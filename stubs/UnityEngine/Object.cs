// Stand-in for the Unity engine's object model (Object, Component, MonoBehaviour, GameObject,
// Transform): only the members that the scripts call. Engine.cs plays the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }

		/// <summary>
		/// As in the engine, a missing object tests false: if (rigidbody) ...
		/// </summary>
		public static implicit operator bool(Object anObject)
		{
			return !ReferenceEquals(anObject, null);
		}

		/// <summary>
		/// The stand-in loads no other scene, so every object already lives on.
		/// </summary>
		public static void DontDestroyOnLoad(Object anObject)
		{
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		public AudioSource audio
		{
			get { return gameObject.audio; }
		}

		public Rigidbody rigidbody
		{
			get { return (Rigidbody)gameObject.Find(typeof(Rigidbody)); }
		}

		/// <summary>
		/// Finds the coroutine method by its name, runs it to its first yield and lets the frames
		/// run the rest.
		/// </summary>
		public void StartCoroutine(string aMethodName, object aValue)
		{
			MethodInfo method = GetType().GetMethod(aMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			Engine.StartRoutine((IEnumerator)method.Invoke(this, new object[] { aValue }));
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> m_Components = new List<Component>();

		public GameObject()
		{
			transform = (Transform)AddComponent(typeof(Transform));
		}

		public Transform transform { get; private set; }

		public AudioSource audio
		{
			get { return (AudioSource)Find(typeof(AudioSource)); }
		}

		/// <summary>
		/// Adds the component and runs its Awake at once.
		/// </summary>
		public Component AddComponent(Type aType)
		{
			return Engine.Add(this, aType, null);
		}

		internal void Add(Component aComponent)
		{
			aComponent.gameObject = this;
			m_Components.Add(aComponent);
		}

		internal Component Find(Type aType)
		{
			return m_Components.Find(component => aType.IsInstanceOfType(component));
		}
	}

	public class Transform : Component
	{
		private Vector3 m_LocalEulerAngles;

		public Transform parent { get; set; }

		/// <summary>
		/// Read back within 0–360, as the engine gives them.
		/// </summary>
		public Vector3 localEulerAngles
		{
			get { return m_LocalEulerAngles; }
			set { m_LocalEulerAngles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
		}

		public void Rotate(float anX, float aY, float aZ)
		{
			localEulerAngles = new Vector3(m_LocalEulerAngles.x + anX, m_LocalEulerAngles.y + aY, m_LocalEulerAngles.z + aZ);
		}

		private static float Wrap(float anAngle)
		{
			return (anAngle % 360f + 360f) % 360f;
		}
	}

	public class Rigidbody : Component
	{
		public bool freezeRotation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string aMenuName)
		{
		}
	}
}
