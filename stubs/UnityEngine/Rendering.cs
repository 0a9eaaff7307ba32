// Stand-in for the Unity engine: camera, sprites and canvas. Nothing is drawn; the console player
// prints what is on screen.
using System.Linq;

namespace UnityEngine {
	/// <summary>An orthographic camera looking down the z axis.</summary>
	public class Camera : Behaviour {
		public float orthographicSize = 5;

		public static Camera main {
			get { return Engine.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
		}

		float UnitsPerPixel { get { return 2 * orthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			Vector3 at = transform.position;
			return new Vector3(at.x + (position.x - Screen.width / 2f) * UnitsPerPixel,
				at.y + (position.y - Screen.height / 2f) * UnitsPerPixel, at.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 at = transform.position;
			return new Vector3(Screen.width / 2f + (position.x - at.x) / UnitsPerPixel,
				Screen.height / 2f + (position.y - at.y) / UnitsPerPixel, position.z - at.z);
		}
	}

	public class Sprite : Object {
	}

	public class SpriteRenderer : Component {
		public string sortingLayerName = "Default";
		public int sortingOrder;
	}

	public class Canvas : Behaviour {
	}
}
