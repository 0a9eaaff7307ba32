// Stand-in for the Unity engine: scenes, built by the code that the start registers for each name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class AsyncOperation {
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation = true;
	}
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single, Additive }

	public struct Scene {
		public string name { get; internal set; }
		public bool isLoaded { get { return SceneManager.loaded.Contains(name); } }
	}

	public static class SceneManager {
		static Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static List<(string name, LoadSceneMode mode, AsyncOperation operation)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
		static string active = "";
		internal static List<string> loaded = new List<string>();
		internal static string building;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>The start's part: names a scene and the code that builds its objects.</summary>
		public static void Register(string name, Action build) {
			builders[name] = build;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) {
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		/// <summary>The scene ("Name" or "Scenes/Name") is loaded at the end of the frame.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			if (!builders.ContainsKey(BareName(sceneName))) {
				Debug.Log("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			AsyncOperation operation = new AsyncOperation();
			pending.Add((BareName(sceneName), mode, operation));
			return operation;
		}

		public static Scene GetActiveScene() {
			return new Scene { name = active };
		}

		/// <summary>
		/// This sets the active scene even when that scene is not loaded, unlike Unity, which
		/// returns false and keeps the active scene as it was.
		/// </summary>
		public static bool SetActiveScene(Scene scene) {
			active = scene.name;
			return scene.isLoaded;
		}

		/// <summary>
		/// This destroys the scene's objects at once and returns an operation that is already done,
		/// where Unity unloads the scene over later frames.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(string sceneName) {
			string name = BareName(sceneName);
			loaded.Remove(name);
			foreach (GameObject gameObject in Engine.objects.Where(g => g.scene == name && !g.keep).ToList()) {
				Engine.Destroy(gameObject);
			}
			return new AsyncOperation { isDone = true, progress = 1 };
		}

		static string BareName(string sceneName) {
			return sceneName.Substring(sceneName.LastIndexOf('/') + 1);
		}

		internal static void Reset() {
			pending.Clear();
			loaded.Clear();
			active = "";
			sceneLoaded = null;
		}

		internal static void LoadPending() {
			foreach (var load in pending.ToList()) {
				if (!load.operation.allowSceneActivation) {
					load.operation.progress = 0.9f;
					continue;
				}
				pending.Remove(load);
				Load(load.name, load.mode);
				load.operation.progress = 1;
				load.operation.isDone = true;
			}
		}

		/// <summary>
		/// Single mode destroys every object that DontDestroyOnLoad doesn't keep and makes the new
		/// scene the active one.
		/// </summary>
		internal static void Load(string name, LoadSceneMode mode) {
			if (mode == LoadSceneMode.Single) {
				foreach (GameObject gameObject in Engine.objects.Where(g => !g.keep).ToList()) {
					Engine.Destroy(gameObject);
				}
				loaded.Clear();
				active = name;
			}
			loaded.Add(name);
			building = name;
			builders[name]();
			building = null;
			sceneLoaded?.Invoke(new Scene { name = name }, mode);
		}
	}
}
