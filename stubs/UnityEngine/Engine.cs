// Stand-in for the Unity engine: the frame loop with its messages and coroutines, time and input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	internal static class Engine {
		class Routine {
			public MonoBehaviour owner;
			public IEnumerator body;
			public int frame;
			public float until;
			public AsyncOperation operation;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		static List<Routine> routines = new List<Routine>();
		static Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		static int frame;

		internal static void Reset() {
			objects.Clear();
			routines.Clear();
			frame = 0;
			Time.time = 0;
			Input.Reset();
		}

		internal static void Add(GameObject gameObject) {
			gameObject.scene = SceneManager.building ?? SceneManager.GetActiveScene().name;
			objects.Add(gameObject);
		}

		internal static void Destroy(GameObject gameObject) {
			foreach (Transform child in gameObject.transform.children.ToList()) {
				Destroy(child.gameObject);
			}
			gameObject.destroyed = true;
			gameObject.transform.parent = null;
			objects.Remove(gameObject);
		}

		/// <summary>
		/// Calls a message such as Start or Update: a method without parameters, private or not,
		/// looked up on the component's class and its bases.
		/// </summary>
		internal static void Send(Component component, string message) {
			string key = component.GetType().FullName + "." + message;
			if (!messages.TryGetValue(key, out MethodInfo method)) {
				for (Type type = component.GetType(); method == null && type != typeof(Component); type = type.BaseType) {
					method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				messages[key] = method;
			}
			try {
				method?.Invoke(component, null);
			} catch (TargetInvocationException e) {
				Console.Error.WriteLine(e.InnerException);
			}
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) {
			Routine routine = new Routine { owner = owner, body = body };
			if (Step(routine)) {
				routines.Add(routine);
			}
		}

		/// <summary>Runs the routine to its next yield; false once it has ended.</summary>
		static bool Step(Routine routine) {
			try {
				if (!routine.body.MoveNext()) {
					return false;
				}
			} catch (Exception e) {
				Console.Error.WriteLine(e);
				return false;
			}
			WaitForSeconds wait = routine.body.Current as WaitForSeconds;
			routine.frame = frame;
			routine.until = wait != null ? Time.time + wait.seconds : 0;
			routine.operation = routine.body.Current as AsyncOperation;
			return true;
		}

		/// <summary>
		/// One frame: Start before a behaviour's first Update, Update on every active behaviour,
		/// then the coroutines that may go on, then the scene loads asked for.
		/// </summary>
		internal static void Frame() {
			frame++;
			Time.time = frame * Time.deltaTime;
			List<MonoBehaviour> live = objects.Where(g => g.activeInHierarchy)
				.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
			foreach (MonoBehaviour behaviour in live.Where(b => !b.started).ToList()) {
				behaviour.started = true;
				Send(behaviour, "Start");
			}
			foreach (MonoBehaviour behaviour in live.Where(b => b.gameObject.activeInHierarchy && b.enabled)) {
				Send(behaviour, "Update");
			}
			foreach (Routine routine in routines.ToList()) {
				if (routine.owner.gameObject.destroyed) {
					routines.Remove(routine);
				} else if (frame > routine.frame && Time.time >= routine.until
						&& (routine.operation == null || routine.operation.isDone) && !Step(routine)) {
					routines.Remove(routine);
				}
			}
			SceneManager.LoadPending();
			Input.EndFrame();
		}
	}

	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get { return 0.02f; } }
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public TouchPhase phase;
		public float deltaTime;
	}

	/// <summary>
	/// Mouse and buttons as the console player types them; a down or up is true for one frame. The
	/// console has no touch screen.
	/// </summary>
	public static class Input {
		static bool[] held = new bool[3];
		static bool[] down = new bool[3];
		static bool[] up = new bool[3];
		static string buttonDown;

		public static Vector3 mousePosition { get; internal set; }
		public static int touchCount { get { return 0; } }
		public static bool anyKey { get { return buttonDown != null || held.Any(h => h); } }

		public static Touch GetTouch(int index) {
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public static bool GetButtonDown(string buttonName) {
			return buttonDown == buttonName;
		}

		public static bool GetMouseButtonDown(int button) {
			return down[button];
		}

		public static bool GetMouseButtonUp(int button) {
			return up[button];
		}

		public static bool GetMouseButton(int button) {
			return held[button];
		}

		internal static void PressButton(string buttonName) {
			buttonDown = buttonName;
		}

		internal static void Mouse(int button, bool pressed) {
			held[button] = pressed;
			down[button] = pressed;
			up[button] = !pressed;
		}

		internal static void EndFrame() {
			Array.Clear(down);
			Array.Clear(up);
			buttonDown = null;
		}

		internal static void Reset() {
			EndFrame();
			Array.Clear(held);
		}
	}
}
