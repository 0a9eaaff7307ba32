/*
 * Keeps one game-wide object alive across scene loads that holds the high-score table, trunk
 * unlock flags, difficulty and the current game's status, and stores them in PlayerPrefs. Start
 * must size the arrays before LoadPrefs fills them, and only then is Classic forced unlocked. Each
 * frame Update polls the input helpers and returns to the menu, either by re-showing it in the
 * GameMenu scene or by loading that scene. AddScore keeps the table sorted by score, highest
 * first, and saves after each insert.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// A value type, so assigning it copies every field. The default value (score 0, branch null) marks
/// an empty high-score slot.
/// </summary>
public struct GameStatus {
    public int score;
    public int level;
    public int movesRemain;  // downward count till 0
    public int movesUsed;    // upward count
    public GameTrunk trunk;    // Classic/Highland, etc.
    public string branch;   // Ragui, etc.
    public GameStatus(int score, int level, int remain, int taken, GameTrunk trunk, string branch) {
        this.score = score;  this.level = level; movesRemain = remain; movesUsed = taken;
        this.trunk = trunk;  this.branch = branch;
    }
}

public class GameManager : MonoBehaviour {

	/// <summary>
	/// Read only in Start to size highScores, so changing it later does not resize the table.
	/// </summary>
	public  int               numHighScores = 10;
    /// <summary>
    /// Kept in descending score order by AddScore; slot i is stored under keys ending in "/i".
    /// </summary>
    public  GameStatus[]      highScores;  // uses PlayerPrefs
    public  GameStatus        currStatus;
    public  Difficulty        difficulty;
    /// <summary>
    /// Threshold for GetLongTouch, compared with the summed Touch.deltaTime of a stationary first
    /// touch.
    /// </summary>
    public  float             longTouchSeconds = 1f;
    public  bool              smoothMove = false;

    Touch             inputTouch;
    bool              touchStarted;
    float             touchLength;
    MenuManager       menuManager;
    GemManager        gemManager;
    /// <summary>
    /// State for GetDoubleClick: one_click marks a first press and timer_for_double_click holds its
    /// Time.time.
    /// </summary>
    bool              one_click = false;
    bool              timer_running;
    float             timer_for_double_click;
    float             double_click_time_limit = 0.25f;
	bool              isDoubleClick;

	/// <summary>
	/// Current step of the GetTwinTap state machine (None, Started, Maintained, Ended);
	/// twinTapTimer holds the Time.time of the last step change.
	/// </summary>
	InputTwinTouch    twinTapState;
	bool              twin_tap;
	bool              oneTap = false;
	bool              twinTapTimerRunning = false;
	float             twinTapTimer;
	float             twinTapTimeLimit = 0.5f;
	bool              isTwinTap;
    /// <summary>
    /// Indexed by (int)GameTrunk and sized to the enum's name count, so trunk values must run from
    /// 0 with no gaps.
    /// </summary>
    public bool[]     isUnlocked;

    /// <summary>
    /// State for GetBothClick: which mouse buttons are down as part of a pair, whether one has
    /// already been released (clickedTwin), and the time of the last step, checked against
    /// clickedTimerLimit seconds.
    /// </summary>
    bool              clickedLeft;
    bool              clickedRight;
    bool              clickedTwin;
    float             clickedTimer;
    public float      clickedTimerLimit = 0.1f;
    bool              isLongTouch;
    bool              isBothClick;

    /// <summary>
    /// State for GetLongClick: whether a left press was seen and its Time.time.
    /// </summary>
    bool              isLongClick;
    bool              longClickStarted;
    float             longClickTimer;
    public float      longClickTimerLimit = 1f;


    void Awake() {
        // Keeps this object, and so the loaded prefs and current status, alive when ShowMenu
        // replaces the scene.
        DontDestroyOnLoad(transform.gameObject);
    }

    void Start() {
        // The arrays must exist before LoadPrefs, which writes into them by index.
        highScores  = new GameStatus[numHighScores];
        isUnlocked  = new bool[Enum.GetNames(typeof(GameTrunk)).Length];
        // Starting state: score 0, level 1, 1 move remaining, 0 used, Classic trunk, "Default"
        // branch.
        currStatus  = new GameStatus(0,1,1,0,GameTrunk.Classic,"Default");

        LoadPrefs();
        // Set after loading so a save with Classic stored as locked, or no save at all, still
        // leaves Classic playable.
        isUnlocked[(int)GameTrunk.Classic] = true;
        ShowMenu();
    }

    void Update() {
        // Called every frame, before the menu check, so the pair state machine sees every button
        // down and up event.
        isBothClick = GetBothClick();

        if (IsMenuRequested()) {
            // Inside the menu scene the MenuManager is looked up again each time, because scene
            // objects are replaced on each scene load.
            if (SceneManager.GetActiveScene().name == "GameMenu") {
                menuManager = FindObjectOfType(typeof(MenuManager)) as MenuManager;
                menuManager.ShowMainMenu();
            }
            else {
                ShowMenu();
            }
        }
    }

    public bool IsMenuRequested() {
        if ((Input.GetButtonDown("Cancel")) || isTwinTap || isLongTouch || isLongClick || isBothClick) {
            return true;
        }
        return false;
    }

    public bool isTrunkAvailable(GameTrunk trunk) {
        // Throws IndexOutOfRangeException when the trunk's integer value is outside the unlock
        // array.
        return isUnlocked[(int)trunk];
    }

    public void ResetCurrentGame() {
        // Only resets memory; nothing is saved here.
        currStatus = new GameStatus(0,1,1,0,GameTrunk.Classic,"Default");
    }

    /// <summary>
    /// Follows only the first touch. Stationary frames add their deltaTime to touchLength, and any
    /// phase other than Began, Stationary or Ended (for example Moved) resets the count. The method
    /// returns true on every stationary frame once the total reaches longTouchSeconds, and again on
    /// the Ended frame. For example, with the default 1 second, a finger held still for 1.2 seconds
    /// reports true from about the 1-second mark until it lifts.
    /// </summary>
    bool GetLongTouch() {
        if (Input.touchCount > 0) {
            inputTouch = Input.GetTouch(0);

            if (inputTouch.phase == TouchPhase.Began) {
                touchStarted = true;
                touchLength = 0;
            } else if (inputTouch.phase == TouchPhase.Stationary) {
                if (touchStarted) {
                    touchLength = touchLength + inputTouch.deltaTime;
                } else {
                    touchStarted = true;
                    touchLength = inputTouch.deltaTime;
                }

                if (touchLength >= longTouchSeconds) {
                    return true;
                }
            } else if (inputTouch.phase == TouchPhase.Ended) {
                if (touchLength >= longTouchSeconds) {
                    return true;
                }
            } else {
                touchStarted = false;
                touchLength = 0;
            }

        } else {
            // With no touches the count is cleared, so the next touch starts from zero even if it
            // skips the Began phase.
            if (touchStarted) {
                touchStarted = false;
                touchLength = 0;
            }
        }

        return false;
    }

    // Detect single click, but only if it's long.
    bool GetLongClick() {
        // The press time is recorded here and compared only on the release frame, so true is
        // reported once per click.
        if (Input.GetMouseButtonDown(0)) {
            longClickStarted = true;
            longClickTimer = Time.time;

        } else if (Input.GetMouseButtonUp(0) && longClickStarted) {
            longClickStarted = false;
            // Strictly longer than the limit: with limit 1, a press at 3.0 and a release at 4.2
            // gives true, and a release at exactly 4.0 gives false.
            if (((Time.time - longClickTimer) > longClickTimerLimit)) {
                return true;
            }
        }

        return false;
    }

    public bool GetDoubleTouch() {
        // True on any frame with two or more touches, with no timing.
        if (Input.touchCount > 1) {
            return true;
        }

        return false;
    }

    public bool AddScore(GameStatus gStatus) {
        // Scores below 1 are rejected before currStatus is touched; empty slots hold 0, so any
        // positive score fits while the table has room.
        if (gStatus.score < 1) {
            return false;
        }

        // Stored even when the score does not reach the table; in that case it is not saved here.
        currStatus = gStatus;  // backup curr game status

        int i=0;
        // Stops at the first slot whose score is not above the new one, so the new entry goes
        // ahead of equal scores. For example, table [500,300,300,0,…] and score 300 gives i = 1.
        while ((i < highScores.Length) && (gStatus.score < highScores[i].score)) {
           i++;
        }

        if (i >= highScores.Length) {
            return false;
        }

        // Rejects a status identical to the entry at the insertion slot, so submitting the same
        // result twice adds only one entry.
        if ( (gStatus.score == highScores[i].score)
          && (gStatus.level == highScores[i].level)
          && (gStatus.branch == highScores[i].branch)
          && (gStatus.trunk == highScores[i].trunk)
          && (gStatus.movesRemain == highScores[i].movesRemain)
          && (gStatus.movesUsed == highScores[i].movesUsed)
        ) {
            return false;
        }


        if (i < (highScores.Length)) {
            // Shifts entries down from the end; the lowest entry falls off the table.
            for (int j=highScores.Length-1; j > i; j--) {
                highScores[j] = highScores[j-1];
            }
            highScores[i] = gStatus;

            SavePrefs();
            return true;
        }

        return false;
    }

    public void IncLevel(int level) {
        // Sets the level to the value passed instead of adding to it, and does not save.
        currStatus.level = level;
    }

    public void SavePrefs() {
        // The version and the "name/index" key layout are what LoadPrefs checks to choose the
        // current reader.
        PlayerPrefs.SetString("version", Application.version);

        // The counts are stored so the loader reads no more entries than were written; enums are
        // stored as their integer values.
        PlayerPrefs.SetInt("numScores", highScores.Length);
        for (int i=0; i < highScores.Length; i++) {
            PlayerPrefs.SetInt("score/"+i,     highScores[i].score);
            PlayerPrefs.SetInt("level/"+i,     highScores[i].level);
            PlayerPrefs.SetInt("remain/"+i,    highScores[i].movesRemain);
            PlayerPrefs.SetInt("used/"+i,      highScores[i].movesUsed);
            PlayerPrefs.SetInt("trunk/"+i,     (int)highScores[i].trunk);
            PlayerPrefs.SetString("branch/"+i, highScores[i].branch);
        }

        PlayerPrefs.SetInt("numTrunks", isUnlocked.Length);
        for (int i=0; i < isUnlocked.Length; i++) {
            PlayerPrefs.SetInt("isUnlocked/"+i, isUnlocked[i]? 1:0);
        }

        PlayerPrefs.SetInt("difficulty",  (int)difficulty);

        PlayerPrefs.SetInt("currStatus/level",      currStatus.level);
        PlayerPrefs.SetInt("currStatus/score",      currStatus.score);
        PlayerPrefs.SetInt("currStatus/movesRemain",currStatus.movesRemain);
        PlayerPrefs.SetInt("currStatus/movesUsed",  currStatus.movesUsed);
        PlayerPrefs.SetInt("currStatus/trunk",      (int)currStatus.trunk);
        PlayerPrefs.SetString("currStatus/branch",  currStatus.branch);
    }


    /// <summary>
    /// Reads the current key layout when the stored version is this app's or the save holds the
    /// current keys, so an update keeps the data; a save with neither has the old key names.
    /// </summary>
    public void LoadPrefs() { // only use this entry point
        // On a fresh install neither test holds, so the old reader runs; with no "numScores" key
        // GetInt gives 0 and no slots are read.
        string version = PlayerPrefs.GetString("version");
        if ((version == Application.version) || PlayerPrefs.HasKey("score/0")) {
            _LoadPrefs();
        }
        else {
            _LoadPrefs_old();
        }
    }


    /// <summary>
    /// Reads up to the smaller of the stored count and the table length. Enum values are cast from
    /// ints without a range check, and a slot whose score or level is not positive keeps its
    /// current value.
    /// </summary>
    private void _LoadPrefs() {
        int numScores = PlayerPrefs.GetInt("numScores");
        for (int i=0; (i < numScores) && (i < highScores.Length); i++) {
            int      score = PlayerPrefs.GetInt("score/"+i);
            int      level = PlayerPrefs.GetInt("level/"+i);
            int      remain = PlayerPrefs.GetInt("remain/"+i);
            int      used = PlayerPrefs.GetInt("used/"+i);
            GameTrunk trunk = (GameTrunk)PlayerPrefs.GetInt("trunk/"+i);
            string   branch = PlayerPrefs.GetString("branch/"+i);
            if ((score > 0) && (level > 0)) { // score/level should always be > 0
                highScores[i] = new GameStatus(score, level, remain, used, trunk, branch);
            }
        }

        int numTrunks = PlayerPrefs.GetInt("numTrunks");
        for (int i=0; (i < numTrunks) && (i < isUnlocked.Length); i++) {
            // Any stored value other than 1 reads as locked.
            isUnlocked[i] = (PlayerPrefs.GetInt("isUnlocked/"+i) == 1)? true : false;
        }

        difficulty = (Difficulty)PlayerPrefs.GetInt("difficulty");

        // The fields of the currStatus field are assigned in place, so the restored values replace
        // those set in Start.
        currStatus.level       = PlayerPrefs.GetInt("currStatus/level");
        currStatus.score       = PlayerPrefs.GetInt("currStatus/score");
        currStatus.movesRemain = PlayerPrefs.GetInt("currStatus/movesRemain");
        currStatus.movesUsed   = PlayerPrefs.GetInt("currStatus/movesUsed");
        currStatus.trunk       = (GameTrunk)PlayerPrefs.GetInt("currStatus/trunk");
        currStatus.branch      = PlayerPrefs.GetString("currStatus/branch");
    }

    // Older PlayerPrefs key layout (used when the app version differs)
    private void _LoadPrefs_old() {
        // Same as _LoadPrefs, except that the keys have no "/" before the index and currStatus is
        // not restored, so it keeps the values Start gave it.
        int numScores = PlayerPrefs.GetInt("numScores");
        for (int i=0; (i < numScores) && (i < highScores.Length); i++) {
            int      score = PlayerPrefs.GetInt("score" + i);
            int      level = PlayerPrefs.GetInt("level" + i);
            int      remain = PlayerPrefs.GetInt("remain" + i);
            int      used = PlayerPrefs.GetInt("used" + i);
            GameTrunk trunk = (GameTrunk)PlayerPrefs.GetInt("trunk" + i);
            string   branch = PlayerPrefs.GetString("branch" + i);
            if ((score > 0) && (level > 0)) { // score/level should always be > 0
                highScores[i] = new GameStatus(score, level, remain, used, trunk, branch);
            }
        }

        int numTrunks = PlayerPrefs.GetInt("numTrunks");
        for (int i=0; (i < numTrunks) && (i < isUnlocked.Length); i++) {
            isUnlocked[i] = (PlayerPrefs.GetInt("isUnlocked"+i) == 1)? true : false;
        }

        difficulty = (Difficulty)PlayerPrefs.GetInt("difficulty");
    }

    void ShowMenu() {
        // Loads the scene by path, while Update compares the active scene's plain name with
        // "GameMenu".
        SceneManager.LoadSceneAsync("Scenes/GameMenu");
    }

    /// <summary>
    /// Needs exactly two touches that both begin on the same frame and stay stationary. It returns
    /// true when both end on the same frame; any other phase, or a change in touch count, cancels
    /// the pair.
    /// </summary>
    bool GetTwinTapExact() {
        if (Input.touchCount == 2) {
            if (twin_tap) {  // end twin_tap
                if (Input.GetTouch(0).phase == TouchPhase.Ended) {
                    if (Input.GetTouch(1).phase == TouchPhase.Ended) {
                        twin_tap = false;
                        return true;
                    }
                }

                if ((Input.GetTouch(0).phase != TouchPhase.Stationary) || (Input.GetTouch(1).phase != TouchPhase.Stationary)) {
                    twin_tap = false;
                }
            } else {  // begin twin_tap
                if (Input.GetTouch(0).phase == TouchPhase.Began) {
                    if (Input.GetTouch(1).phase == TouchPhase.Began) {
                        twin_tap = true;
                    }
                }
            }
        } else {
            twin_tap = false;
        }

        return false;
    }


    /// <summary>
    /// Recognises a two-finger tap. The fingers may land together or the second within
    /// twinTapTimeLimit of the first, and they may lift together or one after the other. Each lift
    /// must come within the limit of the previous step, and any movement cancels. For example, with
    /// limit 0.5, both fingers down at t=0 and both up at t=0.3 gives true; one finger up at 0.3
    /// and the other at 0.7 gives true, because the timer restarts at 0.3; both up at 0.6 gives
    /// false.
    /// </summary>
    bool GetTwinTap() {
        if (twinTapState == InputTwinTouch.None) {
            if (Input.touchCount == 1) {
                if (Input.GetTouch(0).phase == TouchPhase.Began) {
                    twinTapState = InputTwinTouch.Started;
                    twinTapTimer = Time.time;
                } else if ((Input.GetTouch(0).phase == TouchPhase.Ended) || (Input.GetTouch(0).phase == TouchPhase.Canceled)) {
                   twinTapState = InputTwinTouch.None;
                }

            } else if (Input.touchCount == 2) {
                if (Input.GetTouch(0).phase == TouchPhase.Began) {
                    if (Input.GetTouch(1).phase == TouchPhase.Began) {
                        twinTapState = InputTwinTouch.Maintained;
                        twinTapTimer = Time.time;
                    }
                }
            }

        } else if (twinTapState == InputTwinTouch.Started) {
            if (Input.touchCount == 1) {
                // A lone first touch that moves, or waits past the limit without a second finger,
                // cancels the tap.
                if ((Input.GetTouch(0).phase != TouchPhase.Stationary) || ((Time.time - twinTapTimer) > twinTapTimeLimit)) {
                    twinTapState = InputTwinTouch.None;
                }
            } else if (Input.touchCount == 2) {
                if (Input.GetTouch(0).phase == TouchPhase.Stationary) {
                    if ((Input.GetTouch(1).phase == TouchPhase.Began) && ((Time.time - twinTapTimer) < twinTapTimeLimit)) {
                        twinTapState = InputTwinTouch.Maintained;
                        twinTapTimer = Time.time;
                    } else {
                        twinTapState = InputTwinTouch.None;
                    }
                } else {
                    twinTapState = InputTwinTouch.None;
                }
            } else {
                twinTapState = InputTwinTouch.None;
            }

        } else if (twinTapState == InputTwinTouch.Maintained) {
            if (Input.touchCount == 2) {
                if ((Input.GetTouch(0).phase == TouchPhase.Stationary) && (Input.GetTouch(1).phase == TouchPhase.Stationary)) {
                    // While both fingers are held, the time is not checked; a long hold fails only
                    // when the fingers lift.
                    return false; // do nothing
                }

                if (Input.GetTouch(0).phase == TouchPhase.Ended) {
                    if (Input.GetTouch(1).phase == TouchPhase.Ended) {
                        if ((Time.time - twinTapTimer) < twinTapTimeLimit) {
                            twinTapState = InputTwinTouch.None;
                            return true;
                        } else {
                            twinTapState = InputTwinTouch.None;
                            return false;
                        }
                    }
                }

                // One finger lifted while the other stays still starts the Ended step, timed from
                // now.
                if (((Input.GetTouch(0).phase == TouchPhase.Ended) && (Input.GetTouch(1).phase == TouchPhase.Stationary))
                 || ((Input.GetTouch(0).phase == TouchPhase.Stationary) && (Input.GetTouch(1).phase == TouchPhase.Ended))) {
                    twinTapState = InputTwinTouch.Ended;
                    twinTapTimer = Time.time;
                } else {
                    twinTapState = InputTwinTouch.None;
                }
            } else {
                twinTapState = InputTwinTouch.None;
            }

        } else if (twinTapState == InputTwinTouch.Ended) {
            if (Input.touchCount == 1) {
                if (Input.GetTouch(0).phase == TouchPhase.Ended) {
                    twinTapState = InputTwinTouch.None;
                    if ((Time.time - twinTapTimer) < twinTapTimeLimit) {
                        return true;
                    }
                } else {
                    if (Input.GetTouch(0).phase != TouchPhase.Stationary) {
                        twinTapState = InputTwinTouch.None;
                    }
                }
            } else {
                twinTapState = InputTwinTouch.None;
            }

        } else {
			// Any enum value not handled above only logs and reports false.
			Debug.Log("**** InputTwinTouch enum updated without checking code");
		}

        return false;
    }

    // Allowed orders:  LR, RL
    bool GetBothClick() {
        // Both buttons must go down within clickedTimerLimit of each other and come up within
        // clickedTimerLimit of each other; true is returned on the second release. For example,
        // with limit 0.1: left down at 0, right down at 0.05, left up at 0.3 (clickedTwin set,
        // timer 0.3), right up at 0.35, and 0.05 < 0.1 gives true.
        if (Input.GetMouseButtonDown(0)) {   // Left click
            if (clickedRight) {
                if ((Time.time - clickedTimer) < clickedTimerLimit) {
                    clickedLeft = true;
                } else {
                    // A second press that comes too late cancels the pair and is not recorded as a
                    // new first press.
                    clickedRight = false;
                }

            } else {
                clickedLeft = true;
                clickedTimer = Time.time;
            }

          } else if (Input.GetMouseButtonUp(0)) {
             if (clickedRight && clickedLeft) {
                clickedLeft = false;
                clickedTwin = true;
                clickedTimer = Time.time;
            } else {
                if (clickedTwin && !clickedRight && ((Time.time - clickedTimer) < clickedTimerLimit)) {
                    clickedTwin = false;
                    clickedLeft = false;
                    clickedRight = false;
                    return true;
                } else {
                    clickedLeft = false;
                    clickedRight = false;
                    clickedTwin = false;
                }
            }
        }

        // Handled after the left button in the same frame, so presses of both buttons on one frame
        // pair with zero elapsed time.
        if (Input.GetMouseButtonDown(1)) {     // Right click
            if (clickedLeft) {
                if ((Time.time - clickedTimer) < clickedTimerLimit) {
                    clickedRight = true;
                } else {
                    clickedLeft = false;
                }

            } else {
                clickedRight = true;
                clickedTimer = Time.time;
            }

          } else if (Input.GetMouseButtonUp(1)) {
             if (clickedRight && clickedLeft) {
                clickedRight = false;
                clickedTwin = true;
                clickedTimer = Time.time;
            } else {
                if (clickedTwin && !clickedLeft && ((Time.time - clickedTimer) < clickedTimerLimit)) {
                    clickedTwin = false;
                    clickedLeft = false;
                    clickedRight = false;
                    return true;
                } else {
                    clickedLeft = false;
                    clickedRight = false;
                    clickedTwin = false;
                }
            }
        }

        return false;
    }

    bool GetDoubleClick() {
        // The second press is not timed here; the expiry check below clears a stale first press,
        // so the method must run every frame to enforce the 0.25 second window. For example, a
        // press at 1.00 and another at 1.20 gives true, while a second press at 1.30 counts as a
        // new first click.
        if (Input.GetMouseButtonDown(0)) {
            if (one_click == false) { // first click
                one_click = true;
                timer_for_double_click = Time.time; // save the current time
            } else {
                one_click = false; // found a double click, now reset
                return true;
            }
        }

        // not a double click within time limit, so set it back to false
        if ((one_click == true) && ((Time.time - timer_for_double_click) > double_click_time_limit)){
            one_click = false;
        }

        return false;
    }

    public bool ResetGameAll() {
        if (!ResetGameScores()) {
              return false;
        }
        if (!ResetTrunkUnlock()) {
            return false;
        }

        ResetCurrentGame();
        // Runs last, so it also removes the keys ResetGameScores just saved; memory keeps the
        // reset values and the next LoadPrefs finds no save.
        PlayerPrefs.DeleteAll();

        return true;
    }

    public bool ResetGameScores() {
        // The default struct has score 0, which AddScore treats as an empty slot and the loaders
        // skip. The save that follows also writes the current unlock flags and currStatus.
        GameStatus initStatus = new GameStatus();
        for (int i=0; i < highScores.Length; i++) {
            highScores[i] = initStatus;
        }
        SavePrefs();
        return true;
    }

    public bool ResetTrunkUnlock() {
        for (int i=0; i < isUnlocked.Length; i++) {
            // Leaves only Classic unlocked; this method does not save.
            isUnlocked[i] = (i == (int)GameTrunk.Classic);
        }

        return true;
    }
}
