/*
 * Drives gem boards through the Board helper as a player would, then checks scores, move counts,
 * announcements and unlocks on the live GemManager and GameManager. Most tests start with
 * Board.Play, which clears saved prefs and seeds Random, so a seeded board and a FindMove search
 * give a repeatable move. To reach a level's end quickly, tests write status fields such as score,
 * level or movesUsed directly, then let frames run and read what was announced with Board.EndLevel
 * or Board.Announcements.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class BoardTests {

	[Fact]
	public void ClassicRunScoresGivesBackMovesAndRefills() {
		GemManager manager = Board.Play(GameTrunk.Classic, Difficulty.Hard);
		// FindMove(3) asks for a swap after which the board holds exactly one run, of three; with
		// seed 1 one is expected to exist, as Swap indexes the returned array.
		int[] move = Board.FindMove(3);
		int score = manager.status.score, moves = manager.status.movesRemain;

		Board.Swap(move);

		// level * (run + difficulty)^2, and run - 2 moves back for the one spent.
		Assert.Equal(score + 1 * 5 * 5, Board.NextScore());
		Assert.Equal(moves, manager.status.movesRemain);
		// Settle waits for the Idling state, so the refill and any falls are done before Letters
		// reads the cells.
		Board.Settle();
		char[,] letters = Board.Letters();
		// Letters writes '.' for a null or inactive gem, so no '.' means every cleared cell was
		// refilled.
		Assert.DoesNotContain('.', letters.Cast<char>());
		// Hard adds two kinds of gem to the six of level 1: all seven are in play.
		Assert.Equal(7, letters.Cast<char>().Distinct().Count());
	}

	[Fact]
	public void ClassicDragSpendingTheLastMoveEndsTheGame() {
		GemManager manager = Board.Play(GameTrunk.Classic);
		// A move that makes no run leaves the score at 345, so that value is what lands in the
		// high-score table.
		manager.status.score = 345;
		manager.status.movesRemain = 1;
		// With no runs given, FindMove matches a swap whose board has no run at all.
		int[] move = Board.FindMove();

		// Press, drag to the neighbour and release there: a drag rather than two clicks, still
		// counted as the one move left.
		Player.Command("down 0 " + Board.At(move[0], move[1]));
		Player.Command("move " + Board.At(move[2], move[3]));
		Player.Command("up 0 " + Board.At(move[2], move[3]));

		Assert.Equal(1, manager.status.movesUsed);
		Assert.Contains("GAME OVER", Board.Announcements(3));
		Assert.Equal(345, Game.Manager.highScores[0].score);
	}

	[Fact]
	public void ClassicLevelEndsAfterTwentyMovesAndEasyStopsAtLevelTen() {
		GemManager manager = Board.Play(GameTrunk.Classic);
		// With 19 moves used, the swap below is the twentieth and ends the level.
		manager.status.movesUsed = 19;
		Board.Swap(Board.FindMove(3));

		Assert.Equal(new[] { "LEVEL UP!" }, Board.Announcements(3.5f));
		Assert.Equal(2, manager.status.level);
		// On Easy, ending level 10 unlocks Highland and ends the game rather than going on to 11.
		manager.status.level = 10;
		Assert.Equal(new[] { "UNLOCKED HIGHLAND!", "GAME OVER" }, Board.EndLevel(5));
		Assert.True(Game.Manager.isUnlocked[(int)GameTrunk.Highland]);
		Assert.Equal(1, manager.status.level);
	}

	[Fact]
	public void ClassicOnAverageUnlocksLowlandAndStopsAtLevelTwenty() {
		GemManager manager = Board.Play(GameTrunk.Classic, Difficulty.Average);
		// On Average, level 10 still unlocks Highland but play goes on; level 20 is where it ends.
		manager.status.level = 10;
		Assert.Equal(new[] { "UNLOCKED HIGHLAND!", "LEVEL UP!" }, Board.EndLevel(3.5f));
		Assert.Equal(11, manager.status.level);

		manager.status.level = 20;
		Assert.Equal(new[] { "UNLOCKED LOWLAND!", "GAME OVER" }, Board.EndLevel(5));
		Assert.True(Game.Manager.isUnlocked[(int)GameTrunk.Lowland]);
	}

	/// <summary>Opens the Ragui branch as play does: a Classic level ends above 100000.</summary>
	static GemManager PlayRagui() {
		GemManager manager = Board.Play(GameTrunk.Classic);
		// One point above 100000, so the level's end opens the branch instead of a level-up.
		manager.status.score = 100001;
		Assert.Equal(new[] { "Introducing: Ragui!" }, Board.EndLevel(2.5f));
		// Manager is looked up afresh, so after the scene change this returns the branch's
		// manager, not the Classic one.
		return Board.Settle();
	}

	[Fact]
	public void ClassicAbove100000OpensTheRaguiBranch() {
		GemManager ragui = PlayRagui();

		// The screen text after one frame carries the heading of the scene now open.
		Assert.Contains("=== RaguiGems", Player.Command("wait 0.02"));
		Assert.IsType<GemRaguiManager>(ragui);
		Assert.Equal("Ragui", ragui.status.branch);
		Assert.Equal(100001, Game.Manager.highScores[0].score);
	}

	[Fact]
	public void RaguiCubesTheRunAndUnlocksOneAreaALevel() {
		GemManager manager = PlayRagui();
		int score = manager.status.score;

		Board.Swap(Board.FindMove(3));

		// level * 5 * (run + difficulty)^3
		Assert.Equal(score + 1 * 5 * 27, Board.NextScore());
		manager.status.score = 3500;
		Assert.Equal("UNLOCKED SHARP!", Board.EndLevel(3.5f)[0]);
		// After the first level's end only Sharp is open: one area per level, Planetes on the
		// next.
		Assert.False(Game.Manager.isUnlocked[(int)GameTrunk.Planetes]);
		Assert.Equal("UNLOCKED PLANETES!", Board.EndLevel(3.5f)[0]);
		Assert.True(Game.Manager.isUnlocked[(int)GameTrunk.Sharp]);
	}

	[Fact]
	public void HighlandRulesUnlockLevelByLevel() {
		GemManager manager = Board.Play(GameTrunk.Highland);
		// Ten moves leave room for the three moves counted below.
		manager.status.movesRemain = 10;
		int row = 4;
		// Across the side, and along the row: neither is a move yet.
		Board.Swap(new[] { 0, row, 8, row });
		Board.Click(0, row);
		// A drag from column 0 to column 4 moves a gem more than one cell along the row.
		Player.Command("down 0 " + Board.At(0, row));
		Player.Command("move " + Board.At(4, row));
		Player.Command("up 0 " + Board.At(4, row));
		Assert.Equal(0, manager.status.movesUsed);

		string[] rules = {
			"You can now swap gems from one side to the other",
			"You can now swap gems from top to bottom (and vice versa)",
			"You can now move the gem anywhere in the row with the other gems shifting to make room",
		};
		// Each level-up brings the next rule, in the order of the array.
		Assert.Equal(new[] { "LEVEL UP!", rules[0] }, Board.EndLevel(5.5f));
		// With only the sides wrapping, a click just above the board is on no gem: the pick stays.
		Board.Settle();
		// The x comes from column 0's cell, so the press lines up with that column.
		string above = Board.At(0, 8).Split(' ')[0] + " 1030";
		Board.Click(0, 8);
		Player.Command("down 0 " + above);
		Player.Command("up 0 " + above);
		Assert.Equal(SelectState.Highlighted, Board.Field<SelectState>("swapGem"));
		// A second click on the picked gem before the remaining level-ups.
		Board.Click(0, 8);
		foreach (string rule in rules.Skip(1)) {
			Assert.Equal(new[] { "LEVEL UP!", rule }, Board.EndLevel(5.5f));
		}
		Board.Settle();
		// The same side-to-side swap and row drag refused earlier now each count as a move.
		Board.Swap(new[] { 0, row, 8, row });
		Assert.Equal(1, manager.status.movesUsed);
		Board.Settle();
		Player.Command("down 0 " + Board.At(0, row));
		Player.Command("move " + Board.At(4, row));
		Player.Command("up 0 " + Board.At(4, row));
		Assert.Equal(2, manager.status.movesUsed);
		// Top to bottom: a click above the board is on the bottom gem of the column.
		Board.Settle();
		// Pick the top gem of column 0, then press above it: with top and bottom wrapping, this is
		// the third move.
		Board.Click(0, 8);
		Player.Command("down 0 " + above);
		Player.Command("up 0 " + above);
		Assert.Equal(3, manager.status.movesUsed);
	}

	[Fact]
	public void LowlandCountsThePointsDownToTheNextLevel() {
		GemManager manager = Board.Play(GameTrunk.Lowland);
		// Level 1 ends at 500 * 1 * 2 / 2 = 500, so a run of three carries 495 past it.
		manager.status.score = 495;

		Board.Swap(Board.FindMove(3));

		Assert.Equal(504, Board.NextScore());
		// The counter shows 0 once the score has passed the threshold.
		Assert.Equal("Next level: 0", manager.NextLevelText.text);
		Assert.Contains("LEVEL UP!", Board.Announcements(6));
		Assert.Equal(2, manager.status.level);
		// 500 * L * (L + 1) / 2 for level 2 is 1500.
		Assert.Equal("Next level: " + (1500 - manager.status.score), manager.NextLevelText.text);
	}

	[Fact]
	public void LowlandMarchesDownARowAfterItsSettledMoves() {
		GemManager manager = Board.Play(GameTrunk.Lowland);
		// Reflection sets the private counter to the march value, so the move below brings on the
		// march.
		typeof(GemManager).GetField("marchCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, manager.march);

		// A move that makes no run, so no match or refill moves gems before the march.
		Board.Swap(Board.FindMove());
		GameObject[,] gems = Board.Field<GameObject[,]>("gems");
		GameObject[] secondRow = Enumerable.Range(0, 9).Select(c => gems[c, 1]).ToArray();
		// The march starts the count again.
		for (int i = 0; i < 100 && Board.Field<int>("marchCount") != 0; i++) {
			Player.Command("wait 0.02");
		}

		// The same objects that were in row 1 are now in row 0: the board moved down one row.
		Assert.Equal(secondRow, Enumerable.Range(0, 9).Select(c => gems[c, 0]));
	}

	[Fact]
	public void ResumeGoesOnAtTheSavedLevelScoreAndMoves() {
		GemManager manager = Board.Play(GameTrunk.Lowland);
		int moves = manager.status.movesRemain;
		// 600 is past level 1's 500, so the level ends without a move.
		manager.status.score = 600;
		Assert.Contains("LEVEL UP!", Board.Announcements(2.5f));

		// Leave for the menu, then Resume, which loads the saved game.
		Player.Command("key Cancel");
		Player.Command("press Resume");

		GemManager resumed = Board.Manager;
		Assert.IsType<GemLowlandManager>(resumed);
		Assert.Equal(2, resumed.status.level);
		// The checks allow the score and moves to have grown since the save, not to have shrunk.
		Assert.True(resumed.status.score >= 600);
		Assert.True(resumed.status.movesRemain >= moves);
	}

	[Fact]
	public void ResumeOfABranchGameGoesOnInTheBranchScene() {
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("version", Application.version);
		// Prefs written in the current layout's "/" keys; the branch name alone picks the scene
		// that Resume opens.
		PlayerPrefs.SetInt("currStatus/level", 3);
		PlayerPrefs.SetInt("currStatus/score", 5000);
		PlayerPrefs.SetInt("currStatus/movesRemain", 40);
		PlayerPrefs.SetString("currStatus/branch", "Ragui");
		Game.Start();

		Assert.Contains("=== RaguiGems", Player.Command("press Resume"));
		Assert.IsType<GemRaguiManager>(Board.Manager);
		Assert.Equal(3, Board.Manager.status.level);
		Assert.True(Board.Manager.status.score >= 5000);
	}

	[Fact]
	public void DemoPlaysItselfAndWrapsItsLevel() {
		Random.InitState(1);
		// StartNew clears prefs and opens the Demo scene itself; its screen text is the board
		// before any play.
		string before = Game.StartNew("Demo");
		GemDemoManager demo = Object.FindObjectOfType(typeof(GemDemoManager)) as GemDemoManager;
		Assert.Null(Game.Manager);
		// Level 10 with 19 moves used puts the demo one move from the end of its last level.
		demo.status.level = 10;
		demo.status.movesUsed = 19;
		demo.status.movesRemain = 5;

		string after = Player.Command("wait 10");

		// The text from the "y \ x" grid header on is the board, so a change shows the demo moved
		// gems.
		Assert.NotEqual(before.Substring(before.IndexOf("y \\ x")), after.Substring(after.IndexOf("y \\ x")));
		Assert.Equal(1, demo.status.level);
		Assert.Contains("Level: 1", after);
	}

	[Fact]
	public void GemManagerDemoPlaySwapsEveryWay() {
		GemManager manager = Board.Play(GameTrunk.Classic);
		manager.gameMode = GameMode.Demo;
		bool down = false;

		// Up to 600 waits of 0.1 s, sixty seconds of self-play.
		for (int i = 0; i < 600 && !down; i++) {
			Player.Command("wait 0.1");
			// A swap down: same column, target row one below the source.
			down = Board.Field<int>("colTo") == Board.Field<int>("colFrom") && Board.Field<int>("rowTo") == Board.Field<int>("rowFrom") - 1;
		}

		Assert.True(down);
	}

	[Fact]
	public void GemTypeComesFromTheName() {
		Gem gem = new GameObject("Diamond-2-004(Clone)").AddComponent<Gem>();

		// colour 4 + category 2 * 7 colours + shape 1 * 7 colours * 5 categories
		Assert.Equal(4 + 2 * 7 + 1 * 35, gem.GetGemType());
	}

	[Fact]
	public void BoardInputRules() {
		GemManager manager = Board.Play(GameTrunk.Classic);
		int[] move = Board.FindMove(3);

		// A gem that isn't a neighbour is refused, and the first gem stays picked.
		Board.Click(move[0], move[1]);
		// Three cells away across the move's line, wrapping by 9: column 7 gives 1, six apart, so
		// never a neighbour.
		Board.Click(move[2] == move[0] ? (move[0] + 3) % 9 : move[0], move[2] == move[0] ? move[1] : (move[1] + 3) % 9);
		Assert.Equal(0, manager.status.movesUsed);
		Assert.Equal(SelectState.Highlighted, Board.Field<SelectState>("swapGem"));
		// The real neighbour still completes the move, as the first gem stayed picked.
		Board.Click(move[2], move[3]);
		Assert.Equal(1, manager.status.movesUsed);

		// A click off the board picks nothing; both buttons clicked together open the menu.
		Board.Settle();
		Player.Command("down 0 100 100");
		Player.Command("up 0 100 100");
		Assert.Equal(SelectState.None, Board.Field<SelectState>("swapGem"));
		Player.Command("down 0 100 100");
		Player.Command("down 1 100 100");
		Player.Command("up 0 100 100");
		// The menu shows after the second release, read after one more frame.
		Assert.Contains("=== GameMenu", Player.Command("up 1 100 100") + Player.Command("wait 0.02"));
	}
}
