using System;
using UnityEngine;

/// <summary>
/// The start: registers the scenes and runs the player from the first scene, Boot, with commands
/// typed on standard input.
/// </summary>
public static class Program {

	public static void Main(string[] args) {
		Scenes.Register();
		Player.Run("Boot", Console.In, Console.Out);
	}
}
