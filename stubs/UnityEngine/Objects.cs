// Stand-in for the Unity engine: objects, components and the transform hierarchy, as far as the
// game's scripts and scenes call them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		string objectName;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		/// <summary>
		/// Copies the GameObject (or the component's GameObject) with its components and children;
		/// the copy is named name + "(Clone)" and stands at the root.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object {
			Component component = original as Component;
			GameObject source = component != null ? component.gameObject : original as GameObject;
			GameObject copy = source.Copy(null);
			copy.name = source.name + "(Clone)";
			if (component == null) {
				return copy as T;
			}
			return copy.components[source.components.IndexOf(component)] as T;
		}

		public static void Destroy(Object obj) {
			GameObject gameObject = obj as GameObject;
			if (gameObject != null) {
				Engine.Destroy(gameObject);
			}
		}

		/// <summary>Only live objects on active GameObjects are found.</summary>
		public static Object FindObjectOfType(System.Type type) {
			return Engine.objects.Where(g => g.activeInHierarchy)
				.SelectMany(g => g.components).FirstOrDefault(c => type.IsInstanceOfType(c));
		}

		public static void DontDestroyOnLoad(Object target) {
			(target as GameObject).keep = true;
		}

		internal Object Clone() {
			return (Object)MemberwiseClone();
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool keep;
		internal string scene;
		public string tag = "Untagged";
		public Transform transform;

		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Engine.Add(this);
		}

		public bool activeSelf { get { return active; } }

		/// <summary>Active only when it and all its parents are.</summary>
		public bool activeInHierarchy {
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			active = value;
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			Engine.Send(component, "Awake");
			return component;
		}

		public T GetComponent<T>() where T : class {
			return components.OfType<T>().FirstOrDefault();
		}

		/// <summary>The object first, then its children, hidden ones too.</summary>
		public T GetComponentInChildren<T>() where T : class {
			T found = GetComponent<T>();
			foreach (Transform child in transform.children) {
				found = found ?? child.gameObject.GetComponentInChildren<T>();
			}
			return found;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		internal GameObject Copy(Transform parent) {
			GameObject copy = new GameObject(name);
			copy.tag = tag;
			copy.active = active;
			copy.transform.position = transform.position;
			copy.transform.localScale = transform.localScale;
			copy.transform.eulerAngles = transform.eulerAngles;
			copy.transform.parent = parent;
			foreach (Component component in components.Skip(1)) {
				Component clone = (Component)component.Clone();
				clone.gameObject = copy;
				copy.components.Add(clone);
				// Listeners added at run time stay with the original.
				if (clone is UI.Button) {
					((UI.Button)clone).onClick = new UI.Button.ButtonClickedEvent();
				}
			}
			foreach (Transform child in transform.children.ToList()) {
				child.gameObject.Copy(copy.transform);
			}
			return copy;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponentInChildren<T>() where T : class {
			return gameObject.GetComponentInChildren<T>();
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		/// <summary>Runs the routine to its first yield at once; it ends with its object.</summary>
		public void StartCoroutine(IEnumerator routine) {
			Engine.StartCoroutine(this, routine);
		}
	}

	/// <summary>Positions are kept in world space; the parent only forms the hierarchy.</summary>
	public class Transform : Component {
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 position;
		public Vector3 localScale = Vector3.one;
		public Vector3 eulerAngles;

		public Transform parent {
			get { return parentTransform; }
			set {
				if (parentTransform != null) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null) {
					value.children.Add(this);
				}
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) {
			eulerAngles += new Vector3(xAngle, yAngle, zAngle);
		}
	}
}
