/*
 * Runs a match-three gem board from Update as a small state machine. Start picks the mobile or
 * desktop grid, then NewGame and InitLevel fill gems with random prefab instances whose z position
 * holds their prefab index. While Idling, UserInput turns clicks, or in Demo mode random picks,
 * into an adjacent swap. SwapGems exchanges array entries and starts SmoothMove coroutines, which
 * are counted in moving. Once nothing moves, ProcessGems clears runs of three or more equal z
 * values, drops the gems above and spawns new ones at the top, and status values are mirrored into
 * the Text fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GemDemoManager : MonoBehaviour {
	public GameStatus status;

	public GameMode gameMode = GameMode.Demo;
	public int movesPerLevel = 20;
	
	public Vector3 mobileGrid = new Vector3(5, 9, 2.15f);
	public Vector2 mobileOffset = new Vector2(-4.3f, -8.5f);
	public float mobileBoardWidth = 0.56f;
	public int mobileBasePrefabs = 3;
	
	public Vector3 desktopGrid = new Vector3(8, 9, 2.3f);
	public Vector2 desktopOffset = new Vector2(-8, -8);
	public float desktopBoardWidth = 1;
	public int desktopBasePrefabs = 5;
	
	public bool testMobile;

	public float gemSpeed = 10.0f;
	public float gameOverDelay = 2.0f;
	public float levelUpDelay = 1.0f;
	/// <summary>
	/// Added to each new gem's x and y local scale in NewGem.
	/// </summary>
	public float adjGemScale;

	public Text ScoreText;
	public Text LevelText;
	public Text MovesText;
	public Text NextLevelText;
	public Text AnnounceText;
	public GameObject gameBoard;
	public GameObject hilight;
	public GameObject[] gemPrefabs;

	private int rows = 9;
	private int cols = 8;
	/// <summary>
	/// Number of SmoothMove coroutines in flight; Update waits for zero before leaving Swapping,
	/// Dropping or Processing.
	/// </summary>
	private int moving = 0;
	private GameState state;
	private Vector2 offset;
	private float height;
	private float width;
	private int basePrefabs;
	private int numPrefabs;
	private GameObject[,] gems;
	/// <summary>
	/// Holds the selected source gem, so non-null means a first click is pending; NewGem also uses
	/// it briefly and resets it to null.
	/// </summary>
	private GameObject swap;
	private int colFrom;
	private int rowFrom;
	private int colTo;
	private int rowTo;
	/// <summary>
	/// Fractional grid coordinates written by GetGemUnderMouse; callers truncate them to column and
	/// row.
	/// </summary>
	private Vector3 mouseAt;
	/// <summary>
	/// Taken from each Text field's initial text in Start; the setters append their number to it.
	/// </summary>
	private string prfxScore;
	private string prfxLevel;
	private string prfxMoves;
	private string prfxNextLevel;
	private GameManager manager;

	void Start() {
		manager = FindObjectOfType(typeof(GameManager)) as GameManager;
		status = new GameStatus(0,0,0,0,GameTrunk.Classic,"Default");
		if (manager != null) {
			GameStatus tmp = manager.currStatus;
			// The manager's status replaces the fresh record only when it belongs to the Classic
			// trunk.
			if (tmp.trunk == GameTrunk.Classic) {
				status = tmp;
			}
		}
		// Each grid Vector3 packs columns in x, rows in y and cell size in z; the same size is
		// used for width and height.
		if (Application.platform == RuntimePlatform.IPhonePlayer || testMobile) {
			basePrefabs = mobileBasePrefabs;
			cols = (int) mobileGrid.x;
			rows = (int) mobileGrid.y;
			height = mobileGrid.z;
			width = mobileGrid.z;
			offset = mobileOffset;
			gameBoard.transform.localScale = new Vector3(mobileBoardWidth,1,1);
		} else {
			basePrefabs = desktopBasePrefabs;
			cols = (int) desktopGrid.x;
			rows = (int) desktopGrid.y;
			height = desktopGrid.z;
			width = desktopGrid.z;
			offset = desktopOffset;
			gameBoard.transform.localScale = new Vector3(desktopBoardWidth,1,1);
		}
		// Must be sized after cols and rows are chosen; every later loop indexes it as [col,row].
		gems = new GameObject[cols,rows];
		prfxScore = ScoreText.text;
		prfxLevel = LevelText.text;
		prfxMoves = MovesText.text;
		prfxNextLevel = NextLevelText.text;
		NewGame();
	}
	
	public GameStatus GetStatus() {
		Debug.Log(status);
		return status;
	}
		
	void SetScore(int score) {
		// In Demo mode the score is never stored or shown, so AddScore has no effect there.
		if (score < 0 || gameMode == GameMode.Demo) return;
		status.score = score;
		ScoreText.text = prfxScore + score;
	}
	
	void AddScore(int add) {
		if (add > 0) {
			// Score grows with the square of the run length times level: a run of 4 at level 2
			// adds 2*16 = 32.
			SetScore(status.score + (status.level * (add * add)));
		}
	}
	
	void SetLevel(int level) {
		if (level < 1) return;
		if (gameMode == GameMode.Demo && level > 10) {
			level = 1;
		}
		status.level = level;
		LevelText.text = prfxLevel + level;
	}
	
	void SetMoves(int moves) {
		if (moves < 0) return;
		status.movesRemain = moves;
		MovesText.text = prfxMoves + moves;
	}

	void SetMovesTaken(int movesTaken) {
		if (movesTaken < 0) return;
		status.movesUsed = movesTaken;
		// Shows moves left until level-up, e.g. 20 - 7 = 13.
		NextLevelText.text = prfxNextLevel + (movesPerLevel - status.movesUsed);
	}
		
	/// <summary>
	/// A move both lowers movesRemain and counts toward movesUsed; with no moves left nothing
	/// changes and false is returned.
	/// </summary>
	bool TakeMove() {
		if (status.movesRemain > 0) {
			SetMoves(status.movesRemain - 1);
			AddMovesTaken(1);
			return true;
		}
		return false;
	}
	
	void AddMovesTaken(int add) {
		if (add > 0) {
			SetMovesTaken(status.movesUsed + add);
		}
	}
	
	void AddMoves(int add) {
		if (add > 0) {
			SetMoves(status.movesRemain + add);
		}
	}
	
	void NewGame() {
		status.movesUsed = 0;
		moving = 0;
		SetScore(0);
		SetLevel(1);
		// A game starts with one move; further moves come only from matches through AddMoves.
		SetMoves(1);
		for (int i=0; i<cols; i++) {
			for (int j=0; j<rows; j++) {
				Destroy(gems[i,j]);
			}
		}

		ScoreText.enabled = true;
		LevelText.enabled = true;
		MovesText.enabled = true;
		NextLevelText.enabled = true;
		AnnounceText.enabled = true;
		
		InitLevel();
	}
	
	void InitLevel() {
		// Each level adds one prefab kind, capped at gemPrefabs.Length in NewGem; desktop level 1
		// draws from 6 kinds.
		numPrefabs = basePrefabs + status.level;
		
		// Fills row by row: with 8 columns, i = 10 gives row 1, column 2.
		for (int i=0; i< (rows*cols); i++) {
			int j = i / cols;
			int k = i % cols;
			NewGem(k, j);
		}
		SetMovesTaken(0);
		hilight.SetActive(false);
		// Processing makes the next Update run ProcessGems, which clears any runs the random fill
		// produced.
		state = GameState.Processing;
	}
	
	IEnumerator GameOver() {
		AnnounceText.text = "GAME OVER";
		// When the manager's AddScore returns true, the high-score message is shown for an extra
		// levelUpDelay.
		if (manager != null && manager.AddScore(status)) {
			AnnounceText.text = "NEW HIGH SCORE!";
			yield return new WaitForSeconds(levelUpDelay);
		}
		yield return new WaitForSeconds(gameOverDelay);
		AnnounceText.text = string.Empty;
		NewGame();
	}

	/// <summary>
	/// Runs while state is Paused; the level is raised before InitLevel so the larger prefab count
	/// applies, and InitLevel's Processing state resumes Update.
	/// </summary>
	IEnumerator LevelUp() {
		if (manager != null && manager.AddScore(status)) {
			AnnounceText.text = "NEW HIGH SCORE!";
			yield return new WaitForSeconds(levelUpDelay);
		}
		AnnounceText.text = "LEVEL UP!";
		ClearGems();
		yield return new WaitForSeconds(levelUpDelay);
		SetLevel(status.level + 1);
		AnnounceText.text = string.Empty;
		InitLevel();
	}
	
	void ClearGems() {
		for (int i=0; i<cols; i++) {
			for (int j=0; j<rows; j++) {
				Destroy(gems[i,j]);
			}
		}		
	}

	
	void Update() {
		if (state == GameState.Ended || state == GameState.Paused) {
			return;
		}
		// Game over is checked before level-up, both only from Idling; Demo mode never ends.
		if (status.movesRemain < 1 && state == GameState.Idling && gameMode != GameMode.Demo) {
			state = GameState.Ended;
			StartCoroutine(GameOver());
			return;
		}
		if (status.movesUsed >= movesPerLevel && state == GameState.Idling) {
			state = GameState.Paused;
			StartCoroutine(LevelUp());
			return;
		}
		UserInput();
		ProcessGems();
		// Swapping and Dropping become Processing once moving reaches zero; Processing becomes
		// Idling when a ProcessGems pass started no moves.
		if (state == GameState.Swapping || state == GameState.Dropping) {
			if (moving<1) {
				state = GameState.Processing;
				return;
			}
		}
		if (state == GameState.Processing && moving<1) {
			state = GameState.Idling;
		}
	}
	
	void UserInput() {
		if (state != GameState.Idling) return;
		if (gameMode == GameMode.Demo) {
			// Roughly one frame in twenty tries a random swap; the integer Random.Range excludes
			// its maximum, so colFrom runs from 0 to cols-2.
			if (Random.value < 0.05f) {
				colFrom = Random.Range(0, cols-1);
				rowFrom = Random.Range(0, rows-1);
				int swapWhich = Random.Range(0, 4);
				colTo = colFrom;
				rowTo = rowFrom;
				if (swapWhich == 0) {
					colTo = colFrom+1;
				} else if (swapWhich == 1) {
					colTo = colFrom-1;
				} else if (swapWhich == 2) {
					rowTo = rowFrom+1;
				} else {
					rowTo = rowFrom-1;
				}

				// A target off the board is moved to the neighbour on the other side: colFrom 0
				// moving left becomes colTo 1.
				if (colTo < 0) { colTo = 1; }
				else if (colTo >= cols) { colTo = cols - 2; }
				else if (rowTo < 0) { rowTo = 1; }
				else if (rowTo >= rows) { rowTo = rows - 2; }
				
				swap = gems[colFrom,rowFrom];
				SwapGems();
			}
			return;
		}
		// First press selects the cell and shows the highlight there; -1 targets mean no neighbour
		// chosen yet.
		if (Input.GetMouseButtonDown(0) && GetGemUnderMouse() && swap == null) {
			colFrom = (int) mouseAt.x;
			rowFrom = (int) mouseAt.y;
			swap = gems[colFrom,rowFrom];
			hilight.transform.position = new Vector3(colFrom*width+offset.x, rowFrom*height+offset.y, 0);
			hilight.SetActive(true);
			colTo = -1;
			rowTo = -1;
		} else if (Input.GetMouseButtonDown(0) && GetGemUnderMouse() && swap != null) {
			int c = (int) mouseAt.x;
			int r = (int) mouseAt.y;
			if (c == colFrom && r == rowFrom) {
				swap = null;
				hilight.SetActive(false);
			} else if (Mathf.Abs(colFrom-c) + Mathf.Abs(rowFrom-r) == 1) {
				colTo = c;
				rowTo = r;
			}
		} else if (Input.GetMouseButtonUp(0) && GetGemUnderMouse() && swap != null) {
			if (colTo >= 0 && rowTo >= 0) {
				if (colTo == (int) mouseAt.x && rowTo == (int) mouseAt.y) {
					SwapGems();
				}
				swap = null;
				hilight.SetActive(false);
			} else if (colFrom == (int) mouseAt.x || rowFrom == (int) mouseAt.y) {
				if (colFrom != (int) mouseAt.x) {
					rowTo = rowFrom;
					// Start one left and add two when dragged right: column 3 dragged to column 6
					// gives 4.
					colTo = colFrom -1;
					if (colFrom < (int) mouseAt.x) {
						colTo += 2;
					}
					SwapGems();
				} else if (rowFrom != (int) mouseAt.y) {
					colTo = colFrom;
					rowTo = rowFrom -1;
					if (rowFrom < (int) mouseAt.y) {
						rowTo += 2;
					}
					SwapGems();
				}
			}
		}
	}
	
	void SwapGems() {
		// Only the target is bounds-checked; swap must already hold the gem at colFrom,rowFrom.
		if (colTo < 0 || rowTo < 0 || colTo >= cols || rowTo >= rows) return;
		state = GameState.Swapping;
		gems[colFrom,rowFrom] = gems[colTo,rowTo];
		gems[colTo,rowTo] = swap;
		StartCoroutine(SmoothMove(colFrom, rowFrom));
		StartCoroutine(SmoothMove(colTo, rowTo));
		TakeMove();
		swap = null;
		hilight.SetActive(false);
	}

	bool GetGemUnderMouse() {
		mouseAt = Input.mousePosition;
		mouseAt = Camera.main.ScreenToWorldPoint(mouseAt);
		// Converts world position to fractional cells and adds a quarter of the cell size before
		// callers truncate: with size 2.3 that adds 0.575.
		mouseAt.x = (mouseAt.x-offset.x) / width + width/4;
		mouseAt.y = (mouseAt.y-offset.y) / height + height/4;
		if (mouseAt.x < 0 || mouseAt.x >= cols || mouseAt.y < 0 || mouseAt.y >= rows) {
			return false;
		}
		return true;
	}


	/// <summary>
	/// Waits until no object is tagged Moving. Row and column scans only deactivate matched gems,
	/// so a gem in both a row run and a column run counts in both before the compaction pass
	/// destroys it.
	/// </summary>
	void ProcessGems() {
		if (state != GameState.Processing) return;
		if (GameObject.FindGameObjectsWithTag("Moving").Length > 0) return;
		
		int pos;
		int colCount;
		int clear;
		int s;
		for (int j=0; j<rows; j++) {
			for (int i=0;i<cols-2; ) {
				if (gems[i,j].tag != "Gem") {
					Debug.Break();
					i++;
					continue;
				}
				// Gem kind is the prefab index stored in z by NewGem.
				pos = (int) gems[i,j].transform.position.z;
				colCount = 1;
				while (i+colCount < cols && pos == gems[i+colCount,j].transform.position.z) {
					if (gems[i+colCount,j].tag != "Gem") {
						i += colCount;
					} else {
						colCount++;
					}
				}
				// A run of n of at least 3 scores and grants n-2 extra moves: a run of 5 gives 3
				// moves.
				if (colCount > 2) {
					AddScore(colCount);					
					AddMoves(colCount-2);
					for (clear = 0; clear < colCount; clear++) {
						gems[i+clear,j].SetActive(false);
					}
				}
				i += colCount;
			}
		}
		
		for (int i=0; i<cols; i++) {
			for (int j=0; j<rows-2; ) {
				if (gems[i,j].tag != "Gem") {
					j++;
					continue;
				}
				pos = (int) gems[i,j].transform.position.z;
				colCount = 1;
				while (j+colCount < rows && pos == gems[i,j+colCount].transform.position.z) {
					if (gems[i,j+colCount].tag != "Gem") {
						j += colCount;
					} else {
						colCount++;
					}
				}
				if (colCount > 2) {
					AddScore(colCount);					
					AddMoves(colCount-2);
					for (clear = 0; clear < colCount; clear++) {
						gems[i,j+clear].SetActive(false);
					}
				}
				j += colCount;
			}			
		}

		// s counts cleared cells found so far going up the column; each surviving gem above drops
		// by s rows.
		for (int i=0; i<cols; i++) {
			s = 0;
			for (int j=0; j<rows; j++) {
				if (gems[i,j].activeSelf == false) {
					Destroy(gems[i,j]);
					s++;
				} else if (s>0) {
					state = GameState.Dropping;
					gems[i,j-s] = gems[i,j];
					gems[i,j] = null;
					StartCoroutine(SmoothMove(i,j-s));
				}
			}
			// Refills the top s rows; each new gem starts s cells higher and slides down, e.g.
			// with s = 2 the gem for row rows-2 starts at row rows.
			for (int j=(rows-s); j<rows; j++) {
				NewGem(i,j);
				gems[i,j].transform.position += new Vector3(0,s*height,0);
				StartCoroutine(SmoothMove(i,j));
				state = GameState.Dropping;
			}
		}		
		
	}
	
	void NewGem(int col, int row) {
		if (numPrefabs > gemPrefabs.Length) {
			numPrefabs = gemPrefabs.Length;
		}
		// The integer Random.Range gives 0 to numPrefabs-1, and that index also becomes the gem's
		// z.
		int prefabNum = Random.Range(0,numPrefabs);
		swap = gemPrefabs[prefabNum];
		swap = Instantiate(swap);
		swap.transform.parent = transform;
		swap.tag = "Gem";
		swap.transform.position = new Vector3(col*width+offset.x, row*height+offset.y, prefabNum);
		gems[col,row] = swap;
		gems[col,row].transform.localScale += new Vector3(adjGemScale,adjGemScale,0);
		swap = null;
	}
	
	/// <summary>
	/// Tags the gem Moving and raises moving so Update and ProcessGems wait; a gem not tagged Gem
	/// is skipped, so one gem never gets two movers. It steps at gemSpeed units per second until it
	/// reaches the target or stops advancing, then snaps there.
	/// </summary>
	IEnumerator SmoothMove(int i, int j) {
		if (gems[i,j].tag != "Gem") {
			yield break;
		}
		gems[i,j].tag = "Moving";
		moving++;
		Vector3 src = gems[i,j].transform.position;
		Vector3 dst = gems[i,j].transform.position;
		dst.x = i*width+offset.x;
		dst.y = j*height+offset.y;
		do {
			src = gems[i,j].transform.position;
			gems[i,j].transform.position = Vector3.MoveTowards(gems[i,j].transform.position, dst, gemSpeed * Time.deltaTime);
			yield return null;
		} while (gems[i,j].transform.position != dst && gems[i,j].transform.position != src);
		gems[i,j].transform.position = dst;
		moving--;
		gems[i,j].tag = "Gem";
	}

}
