/// <summary>
/// Shared enumerations for board sides, difficulty, gem category, color and shape, game mode, the
/// play-state cycle, trunks, two-finger touch phases and gem selection. The explicit values keep
/// int casts stable.
/// </summary>
public enum BoardSide {
	Top = 0,
	Bottom = 1,
	Left = 2,
	Right = 3,
}

public enum Difficulty {
	/// <summary>
	/// Its number is added to each scoring match in GemRaguiManager.AddScore and is the dropdown
	/// index in MenuManager.
	/// </summary>
	Easy = 0,
	Average = 1,
	Hard = 2,
}

public enum FilledGemCategory {
	Soft = 0,
	Speckled = 1,
	SpeckledMix = 2,
	SpeckledAlt = 3,
	Mixed = 4,
}

public enum FilledGemColor {
	Red = 0,
	Orange = 1,
	Yellow = 2,
	Green = 3,
	Blue = 4,
	Indigo = 5,
	Violet = 6,
}

public enum FilledGemShape {
	Sphere = 0,
	Diamond = 1,
	Star = 2,
	Table = 3,
	Hexagon = 4,
	Donut = 5,
	Lozenge = 6,
	Pyramid = 7,
	Icosahedron = 8,
	Octohedron = 9,
	TwistedStar = 10,
}

public enum GameMode {
	Default = 0,
	Demo = 1,
}

public enum GameState {
	Idling = 0,
	Swapping = 1,
	Processing = 2,
	Dropping = 3,
	Paused = 4,
	Ended = 5,
}

/// <summary>
/// Values index manager.isUnlocked, and the names form scene names and button labels.
/// </summary>
public enum GameTrunk {
	Classic = 0,
	Highland = 1,
	Lowland = 2,
	Útgarð = 3,
	Sharp = 4,
	妖怪 = 5,
	Planetes = 6,
	Astro = 7,
	Cosmic = 8,
	गणेश = 9,
}

public enum InputTwinTouch {
	None = 0,
	Started = 1,
	Maintained = 2,
	Ended = 3,
}

public enum SelectState {
	None = 0,
	Selected = 1,
	Highlighted = 2,
	Swapping = 3,
	Shifting = 4,
}
