// Stand-in for the Unity engine's player loop. Engine is the host's part: one call of
// Engine.RunFrame runs one frame (Start, Update, coroutines, then each camera's OnRenderImage).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// A fixed frame length, so runs are the same every time.
		public const float frameLength = .05f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<Coroutine> routines = new List<Coroutine>();
		private static int frameCount;

		/// <summary>
		/// Unloads the scene and restarts the clock, as loading a new scene does.
		/// </summary>
		public static void Reset()
		{
			objects.ToList().ForEach(Object.Destroy);
			routines.Clear();
			Time.time = 0f;
			Time.timeScale = 1f;
		}

		public static void RunFrame()
		{
			frameCount++;
			Time.unscaledDeltaTime = frameLength;
			Time.deltaTime = frameLength * Time.timeScale;
			Time.time += Time.deltaTime;

			List<MonoBehaviour> running = Running().ToList();
			foreach (MonoBehaviour b in running.Where(b => !b.started))
			{
				b.started = true;
				Call(b, "Start");
			}
			foreach (MonoBehaviour b in running.Where(b => b.enabled && !b.destroyed && b.gameObject.activeInHierarchy))
			{
				Call(b, "Update");
			}

			foreach (Coroutine r in routines.ToList())
			{
				// Unity stops a coroutine when its object is destroyed or deactivated.
				if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)
				{
					routines.Remove(r);
				}
				else if (frameCount > r.frame && Time.time >= r.resumeAt && !Step(r))
				{
					routines.Remove(r);
				}
			}

			foreach (GameObject go in objects.Where(o => o.activeInHierarchy).ToList())
			{
				foreach (Camera cam in go.components.OfType<Camera>().Where(c => c.enabled && !c.destroyed))
				{
					cam.view ??= new RenderTexture { name = go.name };
					cam.targetTexture ??= new RenderTexture();
					foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(b => b.enabled && !b.destroyed))
					{
						Call(b, "OnRenderImage", cam.view, cam.targetTexture);
					}
				}
			}
		}

		private static IEnumerable<MonoBehaviour> Running()
		{
			return objects.Where(o => o.activeInHierarchy)
				.SelectMany(o => o.components.OfType<MonoBehaviour>())
				.Where(b => b.enabled && !b.destroyed);
		}

		// Awake runs once, when a component's object is first active in the scene.
		internal static void Awaken(GameObject go)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
			{
				b.awoken = true;
				Call(b, "Awake");
			}
			go.transform.children.ToList().ForEach(t => Awaken(t.gameObject));
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
		{
			var r = new Coroutine { owner = owner, body = body };
			if (Step(r))
			{
				routines.Add(r);
			}
			return r;
		}

		internal static void StopCoroutine(Coroutine r)
		{
			routines.Remove(r);
		}

		// Runs a coroutine to its next yield and notes when it may resume.
		private static bool Step(Coroutine r)
		{
			try
			{
				if (!r.body.MoveNext())
				{
					return false;
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				return false;
			}
			r.frame = frameCount;
			r.resumeAt = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
			return true;
		}

		// Lifecycle methods are found by name, private ones too, as Unity does. An exception is
		// printed and the frame goes on, as in Unity.
		private static void Call(MonoBehaviour b, string method, params object[] args)
		{
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				m?.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				Console.Error.WriteLine(e.InnerException);
			}
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator body;
		internal int frame;
		internal float resumeAt;
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class WaitForEndOfFrame
	{
	}
}
