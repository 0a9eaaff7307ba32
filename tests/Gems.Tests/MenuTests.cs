/*
 * Boots the menu and checks its buttons, the loading of saved data and the GameManager's
 * high-score table. Tests start with no save through Game.StartNew, or write PlayerPrefs keys
 * first and then call Game.Start, which loads them. A second Game.Start in the same test plays a
 * restart that reads back what the first run saved. Dialogs are driven by pressing their buttons
 * and reading the screen text each command returns.
 */
using UnityEngine;
using Xunit;

public class MenuTests {

	[Fact]
	public void BootOpensTheMenuWithOnlyClassicToPlay() {
		string screen = Game.StartNew();

		Assert.Contains("=== GameMenu", screen);
		Assert.Contains("[Resume (disabled)]", screen);
		screen = Player.Command("press Start Game");
		Assert.Contains("[Classic] [Highland (disabled)] [Lowland (disabled)]", screen);
		// Splitting on "(disabled)" gives one piece more than its count, so nine areas are shut.
		Assert.Equal(9, screen.Split("(disabled)").Length - 1);
		Player.Command("key Cancel");
		Assert.Contains("Version: " + Application.version, Player.Command("press About"));
	}

	/// <summary>
	/// Writes one save whose high-score and unlock keys join name and index with the separator; the
	/// currStatus keys always use "/".
	/// </summary>
	static void SaveGame(string version, string separator) {
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("version", version);
		PlayerPrefs.SetInt("numScores", 1);
		PlayerPrefs.SetInt("score" + separator + "0", 900);
		PlayerPrefs.SetInt("level" + separator + "0", 3);
		PlayerPrefs.SetInt("numTrunks", 10);
		// Index 2 is Lowland, and difficulty 2 is Hard, as the checks below read them.
		PlayerPrefs.SetInt("isUnlocked" + separator + "2", 1);
		PlayerPrefs.SetInt("difficulty", 2);
		PlayerPrefs.SetInt("currStatus/level", 4);
		PlayerPrefs.SetInt("currStatus/trunk", 2);
	}

	/// <summary>
	/// Current layout from this version, current layout from another version, and the older layout.
	/// </summary>
	[Theory]
	[InlineData(true, true)]
	[InlineData(true, false)]
	[InlineData(false, false)]
	public void SavedPrefsAreReadInTheLayoutOfTheirKeys(bool current, bool thisVersion) {
		// A save in the current layout from another version is one that an update finds.
		SaveGame(thisVersion ? Application.version : "0.9", current ? "/" : "");

		string screen = Game.Start();

		GameManager manager = Game.Manager;
		Assert.Equal(900, manager.highScores[0].score);
		Assert.True(manager.isUnlocked[(int)GameTrunk.Lowland]);
		// Classic is open even though the save marks only Lowland.
		Assert.True(manager.isUnlocked[(int)GameTrunk.Classic]);
		Assert.Equal(Difficulty.Hard, manager.difficulty);
		// The current game comes back from the current layout only.
		Assert.Equal(current ? 4 : 1, manager.currStatus.level);
		// Resume is offered only when a current game was loaded.
		Assert.Contains(current ? "[Resume]" : "[Resume (disabled)]", screen);
	}

	[Fact]
	public void DifficultyIsSavedAtOnceAndKeptOverARestart() {
		Game.StartNew();
		Player.Command("press Config");
		// Option 1 is Average; it is saved at once, with no further button.
		Player.Command("choose Difficulty 1");
		// A dropdown holds only its options.
		Assert.Contains("no option 7 in Difficulty", Player.Command("choose Difficulty 7"));

		Assert.Equal(Difficulty.Average, Game.Manager.difficulty);
		// A restart reads the saved difficulty back.
		Game.Start();
		Assert.Equal(Difficulty.Average, Game.Manager.difficulty);
		Assert.Contains("Difficulty: Average (1)", Player.Command("press Config"));
	}

	[Fact]
	public void SavedProgressComesBackAfterARestart() {
		Game.StartNew();
		Game.Manager.isUnlocked[(int)GameTrunk.Highland] = true;
		// AddScore both enters the score and saves the game, which the restart returns as the
		// current game with Resume offered.
		Game.Manager.AddScore(new GameStatus(700, 3, 2, 5, GameTrunk.Highland, "Default"));

		string screen = Game.Start();

		GameManager manager = Game.Manager;
		Assert.Equal(700, manager.highScores[0].score);
		Assert.True(manager.isUnlocked[(int)GameTrunk.Highland]);
		Assert.Equal(GameTrunk.Highland, manager.currStatus.trunk);
		Assert.Equal(3, manager.currStatus.level);
		Assert.Contains("[Resume]", screen);
	}

	[Fact]
	public void ResetScoresAsksFirst() {
		Game.StartNew();
		Game.Manager.AddScore(new GameStatus(500, 2, 0, 20, GameTrunk.Classic, "Default"));
		Player.Command("press Config");

		Assert.Contains("Delete all saved scores?", Player.Command("press Reset Scores"));
		// Cancel closes the dialog and keeps the scores.
		Assert.DoesNotContain("[OK]", Player.Command("press Cancel"));
		Assert.Equal(500, Game.Manager.highScores[0].score);

		Player.Command("press Reset Scores");
		Assert.Contains("High scores have been reset", Player.Command("press OK"));
		Assert.Equal(0, Game.Manager.highScores[0].score);
		// Two seconds later the notice is gone.
		Assert.DoesNotContain("High scores have been reset", Player.Command("wait 2"));
	}

	[Fact]
	public void ResetAllAsksTwiceAndLeavesClassicToPlay() {
		Game.StartNew();
		Game.Manager.isUnlocked[(int)GameTrunk.Highland] = true;
		Game.Manager.AddScore(new GameStatus(500, 2, 0, 20, GameTrunk.Classic, "Default"));
		Player.Command("press Config");

		Assert.Contains("Delete all saved data?", Player.Command("press Reset All"));
		// The second question; Cancel here keeps scores and unlocks alike.
		Assert.Contains("Are you really, really sure?", Player.Command("press OK"));
		Player.Command("press Cancel");
		Assert.Equal(500, Game.Manager.highScores[0].score);
		Assert.True(Game.Manager.isUnlocked[(int)GameTrunk.Highland]);

		Player.Command("press Reset All");
		Player.Command("press OK");
		Assert.Contains("All game data has been removed", Player.Command("press OK"));
		Assert.Equal(0, Game.Manager.highScores[0].score);
		// The version key reads empty, so the save no longer holds one.
		Assert.Equal("", PlayerPrefs.GetString("version"));
		// A reload of the menu still offers Classic, as at a first start.
		Player.Command("key Cancel");
		Assert.Contains("=== HighScores", Player.Command("press High Scores"));
		Player.Command("key Cancel");
		Assert.Contains("[Classic] [Highland (disabled)]", Player.Command("press Start Game"));
	}

	[Fact]
	public void HighScoresListTheTableAndCancelGoesBack() {
		Game.StartNew();
		Game.Manager.AddScore(new GameStatus(1200, 4, 0, 20, GameTrunk.Lowland, "Default"));

		string screen = Player.Command("press High Scores");

		Assert.Contains("=== HighScores", screen);
		// Rows past the entered scores show level 0, Classic, an empty branch and score 0.
		Assert.Matches(@"Rank\s+Level\s+Area\s+Score\n1\s+4\s+Lowland:Default\s+1200\n2\s+0\s+Classic:\s+0\n", screen);
		// The table has ten rows, the last also empty.
		Assert.Matches(@"\n10\s+0\s+Classic:\s+0\n", screen);
		Assert.Contains("=== GameMenu", Player.Command("key Cancel"));
		Player.Command("press Config");
		Assert.Contains("[Start Game]", Player.Command("key Cancel"));
	}

	[Fact]
	public void AddScoreKeepsTheTableInOrder() {
		Game.StartNew();
		GameManager manager = Game.Manager;

		// A zero score is refused by a table whose ten rows all hold 0.
		Assert.False(manager.AddScore(new GameStatus(0, 1, 1, 0, GameTrunk.Classic, "Default")));
		// Each of ten scores beats a 0 row, so all are taken.
		foreach (int score in new[] { 300, 100, 1000, 200, 700, 400, 900, 500, 600, 800 }) {
			Assert.True(manager.AddScore(new GameStatus(score, 1, 1, 0, GameTrunk.Classic, "Default")));
		}
		// Same score and level as an entry: refused as a repeat.
		Assert.False(manager.AddScore(new GameStatus(700, 1, 1, 0, GameTrunk.Classic, "Default")));
		// 50 is below all ten scores.
		Assert.False(manager.AddScore(new GameStatus(50, 1, 1, 0, GameTrunk.Classic, "Default")));
		// An equal score that isn't a repeat goes above the older entry; the last row drops out.
		Assert.True(manager.AddScore(new GameStatus(700, 2, 1, 0, GameTrunk.Classic, "Default")));

		// The 100 fell off the bottom.
		Assert.Equal(new[] { 1000, 900, 800, 700, 700, 600, 500, 400, 300, 200 }, System.Array.ConvertAll(manager.highScores, s => s.score));
		// The newer 700 sits at index 3, above the older one at index 4.
		Assert.Equal(2, manager.highScores[3].level);
	}
}
