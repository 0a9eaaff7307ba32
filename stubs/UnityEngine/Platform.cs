// Stand-in for the Unity engine: saved preferences, the application, the screen and the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Kept in PlayerPrefs.txt in the working folder, a key a line: its kind, name and value,
	/// parted by tabs. Read at first use and written at every change.
	/// </summary>
	public static class PlayerPrefs {
		const string fileName = "PlayerPrefs.txt";
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, object>();
					foreach (string[] line in File.Exists(fileName) ? File.ReadAllLines(fileName).Select(l => l.Split('\t', 3)) : new string[0][]) {
						values[line[1]] = line[0] == "int" ? int.Parse(line[2]) : line[2];
					}
				}
				return values;
			}
		}

		public static int GetInt(string key) {
			return Values.TryGetValue(key, out object value) && value is int ? (int)value : 0;
		}

		public static string GetString(string key) {
			return Values.TryGetValue(key, out object value) && value is string ? (string)value : "";
		}

		public static bool HasKey(string key) {
			return Values.ContainsKey(key);
		}

		public static void SetInt(string key, int value) {
			Values[key] = value;
			Save();
		}

		public static void SetString(string key, string value) {
			Values[key] = value ?? "";
			Save();
		}

		public static void DeleteAll() {
			Values.Clear();
			Save();
		}

		/// <summary>A new start of the program reads the file again.</summary>
		internal static void Reload() {
			values = null;
		}

		static void Save() {
			File.WriteAllLines(fileName, values.Select(v => (v.Value is int ? "int" : "string") + "\t" + v.Key + "\t" + v.Value));
		}
	}

	public enum RuntimePlatform { IPhonePlayer = 8, LinuxPlayer = 13 }

	public static class Application {
		/// <summary>The game's version, from the bundleVersion that its build writes into it.</summary>
		public static string version {
			get {
				return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<AssemblyMetadataAttribute>())
					.First(m => m.Key == "bundleVersion").Value;
			}
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
	}

	public static class Screen {
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
	}

	public static class Debug {
		public static void Log(object message) {
			Console.Error.WriteLine(message);
		}

		/// <summary>Pauses the editor; a built player goes on.</summary>
		public static void Break() {
		}
	}
}
