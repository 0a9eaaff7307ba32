// Stand-in for the Unity engine: vectors, Mathf and Random, as far as the game's scripts call them.
using System;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 one { get { return new Vector3(1, 1, 1); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d) {
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		/// <summary>Equal when closer than 1e-5, so a move that has arrived counts as there.</summary>
		public static bool operator ==(Vector3 a, Vector3 b) {
			Vector3 d = a - b;
			return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f;
		}

		public static bool operator !=(Vector3 a, Vector3 b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return other is Vector3 && this == (Vector3)other;
		}

		public override int GetHashCode() {
			return (x, y, z).GetHashCode();
		}

		/// <summary>Moves at most maxDistanceDelta toward target, and lands on it exactly.</summary>
		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
			Vector3 d = target - current;
			float distance = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
			if (distance <= maxDistanceDelta || distance == 0) {
				return target;
			}
			return current + d * (maxDistanceDelta / distance);
		}
	}

	public static class Mathf {
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }
	}

	public static class Random {
		static System.Random source = new System.Random();

		public static float value { get { return (float)source.NextDouble(); } }

		public static void InitState(int seed) {
			source = new System.Random(seed);
		}

		/// <summary>From min up to, but not including, max.</summary>
		public static int Range(int min, int max) {
			return max > min ? source.Next(min, max) : min;
		}
	}
}
