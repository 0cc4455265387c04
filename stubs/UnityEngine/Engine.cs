// Stand-in for the engine (UnityEngine): objects, components, logging and time, with only the
// members that src/, example/ and tests/ call. It is not the engine.
#region USING
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
#endregion USING

namespace UnityEngine
{
	/// <summary>
	/// Base of the engine's objects. A destroyed object compares equal to null, as in the engine.
	/// </summary>
	public class Object
	{
		private bool destroyed;

		/// <summary>
		/// There are no scene loads in the stand-in, so nothing needs keeping.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		/// <summary>
		/// Takes a component off its object and marks it destroyed.
		/// </summary>
		public static void DestroyImmediate(Object target)
		{
			MonoBehaviour component = target as MonoBehaviour;
			if (component != null)
			{
				component.gameObject.components.Remove(component);
			}

			target.destroyed = true;
		}

		public static bool operator ==(Object lhs, Object rhs)
		{
			bool lhsNull = ReferenceEquals(lhs, null) || lhs.destroyed;
			bool rhsNull = ReferenceEquals(rhs, null) || rhs.destroyed;
			return lhsNull || rhsNull ? lhsNull == rhsNull : ReferenceEquals(lhs, rhs);
		}

		public static bool operator !=(Object lhs, Object rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

		public GameObject(string name)
		{
		}

		/// <summary>
		/// Creates the component on this object and runs its Awake, as the engine does.
		/// </summary>
		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (awake != null)
			{
				awake.Invoke(component, null);
			}

			return component;
		}
	}

	public class MonoBehaviour : Object
	{
		public GameObject gameObject { get; internal set; }

		/// <summary>
		/// Runs the routine at once up to its first yield; EngineLoop.RunFrame resumes it.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutine.Start(routine);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	/// <summary>
	/// The type only; nothing in src/ reads a form.
	/// </summary>
	public class WWWForm
	{
	}

	public static class Application
	{
		/// <summary>
		/// The stand-in is always playing.
		/// </summary>
		public static bool isPlaying
		{
			get { return true; }
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public static class Time
	{
		private static readonly DateTime startup = Process.GetCurrentProcess().StartTime;

		public static float realtimeSinceStartup
		{
			get { return (float)(DateTime.Now - startup).TotalSeconds; }
		}
	}
}
