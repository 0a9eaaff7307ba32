using UnityEngine;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program as its start does, with the scenes it registers.</summary>
static class Game {

	public static string Start(string scene = "Boot") {
		Scenes.Register();
		return Player.Open(scene);
	}

	/// <summary>A first start: no saved data.</summary>
	public static string StartNew(string scene = "Boot") {
		PlayerPrefs.DeleteAll();
		return Start(scene);
	}

	public static GameManager Manager {
		get { return Object.FindObjectOfType(typeof(GameManager)) as GameManager; }
	}
}
