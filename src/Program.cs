using System;
using UnityEngine;

/// <summary>
/// The start: registers the scenes and runs the player from the first scene, Boot, with commands
/// typed on standard input. A scene named as the one argument starts instead, as opening that
/// scene and pressing Play does in the editor.
/// </summary>
public static class Program {

	public static void Main(string[] args) {
		Scenes.Register();
		Player.Run(args.Length > 0 ? args[0] : "Boot", Console.In, Console.Out);
	}
}
