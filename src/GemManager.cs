/*
 * Runs a match-three gem board: it sizes the grid from the screen's aspect ratio and the side gems
 * enter from, fills it with random gem prefabs, and drives play from Update. Each frame, Update
 * checks for game or level end. UserInput then turns mouse actions, or random demo moves, into
 * swaps or shifts, and ProcessGems clears runs of three or more, drops gems into the gaps and
 * spawns replacements. The shared gems array, the state field and the moving counter tie these
 * together: move coroutines raise moving while they animate, and Update advances the state only
 * once it falls back to zero. Status is taken over from a scene GameManager when its trunk
 * matches, and score, level and moves are mirrored into UI labels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public enum TouristDir { Left, Right };
/// <summary>
/// Subclasses supply the trunk and branch through _SetTrunk and _SetBranch and the level-end test
/// through isLevelEnded. They can also override the virtual hooks for scoring, move counting, level
/// setup and gem creation.
/// </summary>
public abstract class GemManager : MonoBehaviour
{
    public GameMode gameMode;
    public GameStatus status;
    public int movesPerLevel = 20;

    /// <summary>
    /// x and y are cell counts before aspect scaling, and z is the world size of one cell, used for
    /// both width and height. The x count is multiplied by the screen ratio in _Start, e.g. 9 on a
    /// 0.5625 screen gives 5.06, truncated to 5.
    /// </summary>
    public Vector3 baseGrid = new Vector3(9, 9, 2.15f);
    /// <summary>
    /// Only one component is used per orientation. Entering from Left or Right, y becomes offset.x;
    /// otherwise y stays offset.y. The other offset axis is recomputed in _Start to centre the
    /// grid.
    /// </summary>
    public Vector2 baseOffset = new Vector2(-7.63f, -8.5f);

    public bool testMobile = false;
    /// <summary>
    /// Added to every spawned gem's x and y scale in NewGem. A gem being dragged is shown at (1 +
    /// adjGemScale) * 1.5 and goes back to 1 + adjGemScale on release.
    /// </summary>
    public float adjGemScale;
    public float ratioPrefabs = 5.5f;
    /// <summary>
    /// Aspect-ratio thresholds read by SetBasePrefab: a ratio below cutOffLow gives 3 gem types,
    /// below cutOffMid gives 4, and otherwise 5.
    /// </summary>
    public float cutOffLow = 0.6f;
    public float cutOffMid = 0.8f;
    /// <summary>
    /// World units per second for MoveTowards. SmoothFloat moves at twice this, SnapBack at
    /// snapBoost times this, and SmoothMove and SmoothMoveWrap at this speed.
    /// </summary>
    public float gemSpeed = 10.0f;
    public float snapBoost = 2.0f;
    public float gemFloat = 1.0f;
    public float gameOverDelay = 2.0f;
    public float levelUpDelay = 1.0f;
    public float ruleUpdateDelay = 3.0f;
    public bool swapAny;
    public bool wrapRows = false;
    public bool wrapCols = false;
    public bool swapRow = false;
    public bool swapCol = false;
    public bool shiftRow = false;
    public bool shiftCol = false;
    public int swapAnyLevel = 0;
    /// <summary>
    /// For wrapRows, wrapCols, swapRow, swapCol, shiftRow and shiftCol, the matching level value
    /// turns the flag on once status.level is strictly greater than it. A value of 0 leaves the
    /// flag as set in the editor. E.g. swapRowLevel 3 enables swapRow when level 4 begins.
    /// </summary>
    public int swapRowLevel = 0;
    public int swapColLevel = 0;
    public int shiftRowLevel = 0;
    public int shiftColLevel = 0;
    public int wrapRowsLevel = 0;
    public int wrapColsLevel = 0;
    /// <summary>
    /// Left and Right swap which baseGrid count becomes rows or columns. Bottom, Left and Right
    /// rotate both the camera and each new gem by the same angle.
    /// </summary>
    public BoardSide enterFrom;
    /// <summary>
    /// Number of settles between march drops, where a settle is any Swapping or Dropping phase that
    /// finishes, cascades included. Update counts settles in marchCount, and ProcessGems drops the
    /// board a row once marchCount exceeds march, so march 3 drops on the fourth settle. With 0,
    /// marchCount stays 0 and no drop happens.
    /// </summary>
    public int march = 0;
    /// <summary>
    /// When true, each Processing pass closes gaps by one row only and spawns at most one gem per
    /// column, so a large clear settles over several passes. When false, gems drop the whole gap
    /// and all refills spawn in one pass.
    /// </summary>
    public bool continuousDetection = false;
    /// <summary>
    /// Added to the aspect-based count of gem types; difficulty and level are added on top later.
    /// </summary>
    public int adjPrefabs = 0;
    /// <summary>
    /// The text each label starts with is kept as a prefix in _Start, and the number is appended to
    /// that prefix on every update.
    /// </summary>
    public Text ScoreText;
    public Text LevelText;
    public Text MovesText;
    public Text NextLevelText;
    public Text AnnounceText;
    public GameObject gameBoard;
    public GameObject hilight;
    /// <summary>
    /// The first numPrefabs entries are drawn from. NewGem clamps numPrefabs to the array length,
    /// so later levels stop adding types once all of them are in play.
    /// </summary>
    public GameObject[] gemPrefabs;
    /// <summary>
    /// Count of running SmoothMove, SnapBack and SmoothMoveWrap animations. Update only leaves
    /// Swapping, Dropping or Processing once this is below 1; SmoothFloat is not counted.
    /// </summary>
    protected int moving = 0;
    protected int floating = 0;
    /// <summary>
    /// Idling accepts input and checks for level or game end. Swapping and Dropping wait for
    /// animations, Processing runs ProcessGems each frame, and Paused and Ended make Update return
    /// at once.
    /// </summary>
    protected GameState state = GameState.Idling;
    /// <summary>
    /// Pointer selection step. None becomes Selected on a press over a gem. Selected becomes
    /// Highlighted on release over the same gem, or Shifting when dragged onto another cell. From
    /// Highlighted, a press on another gem gives Swapping, whose release performs the swap.
    /// </summary>
    protected SelectState swapGem = SelectState.None;
    protected int rows = 9;
    protected int cols = 9;
    /// <summary>
    /// World position of cell (0, 0), set in _Start so the grid is centred on the scaled axis.
    /// </summary>
    protected Vector2 offset;
    protected float height;
    protected float width;
    protected int basePrefabs = 0;
    /// <summary>
    /// Gem types in play this level: basePrefabs plus the level number, set in InitLevel.
    /// </summary>
    protected int numPrefabs = 0;
    /// <summary>
    /// Indexed [column, row]. Gems fall toward row 0 and new ones spawn above row rows - 1. Entries
    /// can be null during refills, or hold inactive gems that ProcessGems has yet to destroy.
    /// </summary>
    protected GameObject[,] gems;
    /// <summary>
    /// Gem held by the player, taken from gems[colFrom, rowFrom] at selection. NewGem also uses it
    /// as scratch and leaves it null.
    /// </summary>
    protected GameObject swap;
    /// <summary>
    /// Source cell of the current move. colTo and rowTo hold the target and can lie off the board
    /// while dragging.
    /// </summary>
    protected int colFrom;
    protected int rowFrom;
    protected int colTo;
    protected int rowTo;
    /// <summary>
    /// Grid cell under the pointer as set by GetGemUnderMouse: x is the column and y the row, both
    /// whole numbers.
    /// </summary>
    protected Vector3 mouseAt;
    protected string prfxScore;
    protected string prfxLevel;
    protected string prfxMoves;
    protected string prfxNextLevel;
    /// <summary>
    /// Set by Update once marchCount reaches march; ProcessGems clears it after a march drop.
    /// </summary>
    protected bool marchDrop = false;
    protected GameManager manager;
    protected int marchCount = 0;
    protected GameTrunk trunk;
    protected string branch;

    /// <summary>
    /// Unity calls Start once; it forwards to the virtual _Start so subclasses can extend setup.
    /// </summary>
    public void Start()
    {
        _Start();
    }

    /// <summary>
    /// Stores the branch name that GameOver writes back into the manager's status.
    /// </summary>
    public virtual void SetBranch(string b)
    {
        branch = b;
    }

    protected abstract void _SetBranch();

    protected abstract void _SetTrunk();

    /// <summary>
    /// Polled by Update whenever the state is Idling, and once at the end of InitLevel, where a
    /// true result pauses the editor.
    /// </summary>
    protected abstract bool isLevelEnded();

    /// <summary>
    /// Trunk and branch must be set before the manager lookup, because the saved status is reused
    /// only when its trunk matches. The manager must be found before SetBasePrefab, which adds its
    /// difficulty. NewGame runs last, once grid size, offsets and label prefixes are known.
    /// </summary>
    protected virtual void _Start()
    {
        _SetTrunk();
        _SetBranch();
        manager = FindObjectOfType(typeof(GameManager)) as GameManager;
        // Fallback status, kept when no manager is found or its saved trunk differs.
        status = new GameStatus(0, 1, 1, 0, trunk, "Default");
        if (manager != null)
        {
            GameStatus msgStatus = manager.currStatus;
            if (msgStatus.trunk == trunk)
            {
                Debug.Log("using game manager status for " + msgStatus.trunk);
                status = msgStatus;
            }
            else
            {
                Debug.Log("using initial game status");
            }
        }
        else
        {
            Debug.Log("game manager not found");
        }
        // Screen width over height, capped at 1. A portrait screen shrinks one grid axis, while a
        // landscape screen leaves the grid at baseGrid.
        float ratio = ((float)Screen.width) / ((float)Screen.height);
        if (ratio > 1.0f)
        {
            ratio = 1.0f;
        }
        height = baseGrid.z;
        width = baseGrid.z;
        SetBasePrefab(ratio);
        // gridRows is the scaled count. It becomes rows when entering from Left or Right and cols
        // otherwise, e.g. baseGrid 9 by 9 at ratio 0.5625 with a top entry gives 5 columns by 9
        // rows.
        float gridRows = baseGrid.x;
        float gridCols = baseGrid.y;
        gridRows *= ratio;
        if (enterFrom == BoardSide.Left || enterFrom == BoardSide.Right)
        {
            rows = (int)gridRows;
            cols = (int)gridCols;
            offset.x = baseOffset.y;
            // Centres the rows on world y 0: with height 2.15 and 5 rows, offset.y is -4.3, so the
            // rows sit at -4.3, -2.15, 0, 2.15 and 4.3.
            offset.y = (-1.0f) * (height) * (rows - 1) / 2.0f;
            // The board backdrop is squeezed by the same ratio on the axis whose cell count was
            // scaled.
            gameBoard.transform.localScale = new Vector3(1.0f, ratio, 1.0f);
        }
        else
        {
            cols = (int)gridRows;
            rows = (int)gridCols;
            offset = baseOffset;
            offset.x = (-1.0f) * (width) * (cols - 1) / 2.0f;
            gameBoard.transform.localScale = new Vector3(ratio, 1.0f, 1.0f);
        }
        // Turning the camera puts the world's top edge, where new gems appear, on the chosen side
        // of the screen. NewGem gives each gem the same turn so it still looks upright.
        if (enterFrom == BoardSide.Bottom)
        {
            Camera.main.transform.Rotate(0.0f, 0.0f, 180.0f);
        }
        else if (enterFrom == BoardSide.Left)
        {
            Camera.main.transform.Rotate(0.0f, 0.0f, -90.0f);
        }
        else if (enterFrom == BoardSide.Right)
        {
            Camera.main.transform.Rotate(0.0f, 0.0f, 90.0f);
        }
        // Sized only after rows and cols are final; every later loop over the board is bounded by
        // cols and rows.
        gems = new GameObject[cols, rows];
        // The prefixes must be captured before NewGame writes numbers into the labels.
        prfxScore = ScoreText.text;
        prfxLevel = LevelText.text;
        prfxMoves = MovesText.text;
        prfxNextLevel = NextLevelText.text;
        NewGame();
    }

    protected virtual void SetBasePrefab(float ratio)
    {
        // E.g. ratio 0.5625 gives 3, 0.7 gives 4 and 1.0 gives 5; adjPrefabs and the difficulty's
        // enum value are then added.
        basePrefabs = (ratio < cutOffLow) ? 3 : ((ratio < cutOffMid) ? 4 : 5);
        basePrefabs += adjPrefabs;
        if (manager != null)
        {
            basePrefabs += (int)manager.difficulty;
        }
    }

    public GameStatus GetStatus()
    {
        Debug.Log(status);
        return status;
    }

    protected virtual void SetScore(int score)
    {
        // Negative scores are ignored, and demo play never changes the score or its label.
        if (score < 0 || gameMode == GameMode.Demo)
        {
            return;
        }
        status.score = score;
        SetScoreText(score);
    }

    protected void SetScoreText(int score)
    {
        ScoreText.text = prfxScore + score;
    }

    protected virtual void AddScore(int add)
    {
        if (add > 0)
        {
            if (manager != null)
            {
                add += (int)manager.difficulty;
            }
            // Score grows by level times the square of the boosted run length. E.g. at level 2, a
            // run of 4 with a difficulty value of 1 gives add 5, so 2 * 25 = 50 points.
            SetScore(status.score + (status.level) * (add * add));
        }
    }

    void SetLevel(int level)
    {
        if (level < 1)
        {
            return;
        }
        // Demo play cycles back to level 1 after level 10 instead of climbing further.
        if (gameMode == GameMode.Demo && level > 10)
        {
            level = 1;
        }
        status.level = level;
        LevelText.text = prfxLevel + level;
    }

    void SetMoves(int moves)
    {
        if (moves < 0)
        {
            return;
        }
        status.movesRemain = moves;
        MovesText.text = prfxMoves + moves;
    }

    protected virtual void SetMovesTaken(int movesTaken)
    {
        if (movesTaken < 0)
        {
            return;
        }
        status.movesUsed = movesTaken;
    }

    protected void SetNextLevelText(int count)
    {
        NextLevelText.text = prfxNextLevel + count;
    }

    /// <summary>
    /// Spends one remaining move and counts it as used. With none left it returns false, and
    /// SwapGems or ShiftSwapGems then set Ended instead of moving gems.
    /// </summary>
    bool TakeMove()
    {
        if (status.movesRemain > 0)
        {
            SetMoves(status.movesRemain - 1);
            AddMovesTaken(1);
            return true;
        }
        return false;
    }

    void AddMovesTaken(int add)
    {
        if (add > 0)
        {
            SetMovesTaken(status.movesUsed + add);
        }
    }

    void AddMoves(int add)
    {
        // ProcessGems calls this with run length minus 2, so a run of 3 earns 1 move and a run of
        // 5 earns 3.
        if (add > 0)
        {
            SetMoves(status.movesRemain + add);
        }
    }

    /// <summary>
    /// Pushes the current status to the labels, destroys gems left from the last board and
    /// re-enables the labels. It then grants capabilities already earned at the current level and
    /// builds the board.
    /// </summary>
    void NewGame()
    {
        SetScore(status.score);
        SetLevel(status.level);
        SetMoves(status.movesRemain);
        for (int i = 0; i < cols; ++i)
        {
            for (int j = 0; j < rows; ++j)
            {
                Destroy(gems[i, j]);
            }
        }
        ScoreText.enabled = true;
        LevelText.enabled = true;
        MovesText.enabled = true;
        NextLevelText.enabled = true;
        AnnounceText.enabled = true;
        LevelUpCapabilities();
        InitLevel();
    }

    /// <summary>
    /// Same thresholds as LevelUp but applied without announcements, for a game resumed at a later
    /// level from the manager's status.
    /// </summary>
    void LevelUpCapabilities()
    {
        if (!wrapCols && wrapColsLevel > 0 && status.level > wrapColsLevel)
        {
            wrapCols = true;
        }
        if (!wrapRows && wrapRowsLevel > 0 && status.level > wrapRowsLevel)
        {
            wrapRows = true;
        }
        if (!shiftCol && shiftColLevel > 0 && status.level > shiftColLevel)
        {
            shiftCol = true;
        }
        if (!shiftRow && shiftRowLevel > 0 && status.level > shiftRowLevel)
        {
            shiftRow = true;
        }
        if (!swapCol && swapColLevel > 0 && status.level > swapColLevel)
        {
            swapCol = true;
        }
        if (!swapRow && swapRowLevel > 0 && status.level > swapRowLevel)
        {
            swapRow = true;
        }
    }

    protected virtual void InitLevel()
    {
        // More gem types each level, e.g. 3 base types at level 2 gives 5; NewGem caps this at
        // gemPrefabs.Length.
        numPrefabs = basePrefabs + status.level;
        for (int i, j, count = 0; count < rows * cols; ++count)
        {
            // count walks the board row by row: with 5 columns, count 7 is row 1, column 2. NewGem
            // takes the column first.
            i = count / cols;
            j = count % cols;
            NewGem(j, i);
        }
        SetMovesTaken(0);
        hilight.SetActive(false);
        // Processing makes the next frames run ProcessGems on the fresh board, so runs made by the
        // random fill are cleared and scored before the player can act.
        state = GameState.Processing;
        if (isLevelEnded())
        {
            Debug.Log("level ended during init, ending game");
            Debug.Break();
        }
    }

    /// <summary>
    /// Reports the final status to the manager and shows the game-over text for gameOverDelay
    /// seconds. It then restarts at level 1 with the score zeroed. Update stays idle meanwhile
    /// because the caller set Ended, and InitLevel later sets Processing.
    /// </summary>
    IEnumerator GameOver()
    {
        //if the global game manager is present, add the score to it
        if (manager != null)
        {
            if (manager.AddScore(status))
            {
                AnnounceText.text = "NEW HIGH SCORE!";
                yield return new WaitForSeconds(levelUpDelay);
            }
            //resetting the game data in the game manager
            manager.ResetCurrentGame();
            // Writing trunk and branch after ResetCurrentGame keeps the manager's status tied to
            // this game, which _Start requires before reusing it.
            manager.currStatus.trunk = trunk;
            manager.currStatus.branch = branch;
        }
        AnnounceText.text = "GAME OVER";
        yield return new WaitForSeconds(gameOverDelay);
        AnnounceText.text = "";
        // The restart begins with a single remaining move; NewGame pushes these values to the
        // labels.
        status.score = 0;
        status.level = 1;
        status.movesRemain = 1;
        status.movesUsed = 0;
        NewGame();
    }

    /// <summary>
    /// Runs while Update is Paused. It reports the score and may end the game on capped
    /// difficulties. It then clears the board, raises the level and announces each newly unlocked
    /// rule in turn. Last it rebuilds the board, whose InitLevel sets Processing and resumes play.
    /// </summary>
    protected virtual IEnumerator LevelUp()
    {
        //if the global game manager is present, add the score to it
        if (manager != null)
        {
            if (manager.AddScore(status))
            {
                AnnounceText.text = "NEW HIGH SCORE!";
                yield return new WaitForSeconds(levelUpDelay);
            }
            //stop gameplay on easy difficulty after level 10
            if (manager.difficulty == Difficulty.Easy && status.level >= 10)
            {
                state = GameState.Ended;
                StartCoroutine(GameOver());
                yield break;
            }
            //same with average difficulty: after level 20, we stop.
            if (manager.difficulty == Difficulty.Average && status.level >= 20)
            {
                state = GameState.Ended;
                StartCoroutine(GameOver());
                yield break;
            }
        }
        AnnounceText.text = "LEVEL UP!";
        // The gems are destroyed before the pause, but their slots in gems stay filled until
        // InitLevel replaces each one.
        ClearGems();
        yield return new WaitForSeconds(levelUpDelay);
        // The level rises before the rule checks, so a rule whose threshold is L unlocks when
        // level L + 1 begins.
        SetLevel(status.level + 1);
        if (manager != null)
        {
            manager.IncLevel(status.level);
        }
        if (!wrapCols && wrapColsLevel > 0 && status.level > wrapColsLevel)
        {
            wrapCols = true;
            AnnounceText.text = "You can now swap gems from one side to the other";
            yield return new WaitForSeconds(ruleUpdateDelay);
        }
        if (!wrapRows && wrapRowsLevel > 0 && status.level > wrapRowsLevel)
        {
            wrapRows = true;
            AnnounceText.text = "You can now swap gems from top to bottom (and vice versa)";
            yield return new WaitForSeconds(ruleUpdateDelay);
        }
        if (!shiftCol && shiftColLevel > 0 && status.level > shiftColLevel)
        {
            shiftCol = true;
            AnnounceText.text = "You can now move the gem anywhere in the row with the other gems shifting to make room";
            yield return new WaitForSeconds(ruleUpdateDelay);
        }
        if (!shiftRow && shiftRowLevel > 0 && status.level > shiftRowLevel)
        {
            shiftRow = true;
            AnnounceText.text = "You can now move the gem anywhere in the column with the other gems shifting to make room";
            yield return new WaitForSeconds(ruleUpdateDelay);
        }
        if (!swapCol && swapColLevel > 0 && status.level > swapColLevel)
        {
            swapCol = true;
            AnnounceText.text = "You can now swap the gem with any other in the same row";
            yield return new WaitForSeconds(ruleUpdateDelay);
        }
        if (!swapRow && swapRowLevel > 0 && status.level > swapRowLevel)
        {
            swapRow = true;
            AnnounceText.text = "You can now swap the gem with any other in the same column";
            yield return new WaitForSeconds(ruleUpdateDelay);
        }
        AnnounceText.text = "";
        InitLevel();
    }

    void ClearGems()
    {
        for (int i = 0; i < cols; ++i)
        {
            for (int j = 0; j < rows; ++j)
            {
                Destroy(gems[i, j]);
            }
        }
    }

    /// <summary>
    /// Runs once per frame. Game end is tested before level end, so running out of moves wins when
    /// both hold, and demo play skips the out-of-moves test. Input is read before ProcessGems, and
    /// the transitions at the end use the moving count after both have run.
    /// </summary>
    void Update()
    {
        if (state == GameState.Ended || state == GameState.Paused)
        {
            //game over message is being displayed. wait for it to timeout.
            return;
        }
        if (isGameEnded() && state == GameState.Idling && gameMode != GameMode.Demo)
        {
            state = GameState.Ended;
            StartCoroutine(GameOver());
            return;
        }
        if (isLevelEnded() && state == GameState.Idling)
        {
            state = GameState.Paused;
            StartCoroutine(LevelUp());
            //new game will be generated once message has expired
            return;
        }
        UserInput();
        ProcessGems();
        // A finished swap or drop goes back to Processing, so runs made by falling gems are found
        // too; each such settle counts toward march.
        if ((state == GameState.Swapping || state == GameState.Dropping) && moving < 1)
        {
            if (march > 0)
            {
                marchCount++;
            }
            if (march <= marchCount)
            {
                marchDrop = true;
            }
            //setting state here waits for falling gems to settle before reprocessing
            state = GameState.Processing;
        }
        else if (state == GameState.Processing && moving < 1)
        {
            //set idle state once gems have been processed and aren't moving anymore
            state = GameState.Idling;
            swapGem = SelectState.None;
        }
    }

    /// <summary>
    /// True when no moves remain; subclasses may add conditions.
    /// </summary>
    protected virtual bool isGameEnded()
    {
        return (status.movesRemain < 1);
    }

    /// <summary>
    /// i and j are the source column and row, and a and b the target's. Any rule that matches
    /// allows the move. j == b means the same row, so swapCol and shiftCol allow moves along a row,
    /// and swapRow and shiftRow allow moves along a column.
    /// </summary>
    protected virtual bool isValidMove(int i, int j, int a, int b)
    {
        if (swapAny)
        {
            //allow user to swap any gem to any place on the board
            return true;
        }
        else if ((swapCol || shiftCol) && j == b)
        {
            return true;
        }
        else if ((swapRow || shiftRow) && i == a)
        {
            return true;
        }
        else if (wrapCols && j == b && Mathf.Min(i, a) == 0 && Mathf.Max(i, a) == cols - 1)
        {
            // Wrapping pairs the two end cells of a row, e.g. (0, 3) and (8, 3) with 9 columns;
            // the next rule does the same for a column.
            return true;
        }
        else if (wrapRows && i == a && Mathf.Min(j, b) == 0 && Mathf.Max(j, b) == rows - 1)
        {
            return true;
        }
        else if (Mathf.Abs(i - a) + Mathf.Abs(j - b) == 1)
        {
            //allow only adjacent swapping
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing unless Idling. Demo play makes random neighbour swaps; otherwise the swapGem
    /// state machine advances at most one step per frame from mouse button events.
    /// </summary>
    void UserInput()
    {
        if (state != GameState.Idling)
        {
            //only accept user input if gems aren't moving
            return;
        }
        //Demo mode is auto-playing
        if (gameMode == GameMode.Demo)
        {
            // About 5% of idle frames start a random move.
            float rand = UnityEngine.Random.value;
            if (rand < 0.05f)
            {
                // Random.Range with ints excludes the maximum, so the source column is 0 to cols -
                // 2 and the row 0 to rows - 2. swapWhich picks right, left, up or down.
                colFrom = UnityEngine.Random.Range(0, cols - 1);
                rowFrom = UnityEngine.Random.Range(0, rows - 1);
                int swapWhich = UnityEngine.Random.Range(0, 4);
                colTo = colFrom;
                rowTo = rowFrom;
                if (swapWhich == 0)
                {
                    colTo = colFrom + 1;
                }
                else if (swapWhich == 1)
                {
                    colTo = colFrom - 1;
                }
                else if (swapWhich == 2)
                {
                    rowTo = rowFrom + 1;
                }
                else
                {
                    rowTo = rowFrom - 1;
                }
                // A target past an edge is reflected inward, e.g. column 0 moving left gives -1,
                // which is replaced by 1.
                if (colTo < 0)
                {
                    colTo = 1;
                }
                else if (colTo >= cols)
                {
                    colTo = cols - 2;
                }
                if (rowTo < 0)
                {
                    rowTo = 1;
                }
                else if (rowTo >= rows)
                {
                    rowTo = rows - 2;
                }
                swap = gems[colFrom, rowFrom];
                SwapGems();
                // Gives back the remaining move SwapGems just spent; movesUsed still grows.
                status.movesRemain++;
            }
            return;
        }
        //user is playing
        if (swapGem == SelectState.None)
        {
            //wait for user to select gem
            if (Input.GetMouseButtonDown(0) && GetGemUnderMouse())
            {
                // mouseAt holds whole numbers, so these casts only convert the type.
                colFrom = (int)mouseAt.x;
                rowFrom = (int)mouseAt.y;
                swap = gems[colFrom, rowFrom];
                swapGem = SelectState.Selected;
            }
        }
        else if (swapGem == SelectState.Selected)
        {
            //check if after mouse button is released we're still hovering over the selected gem
            if (Input.GetMouseButtonUp(0))
            {
                // Releasing over the pressed gem highlights it for a click-then-click swap;
                // releasing elsewhere drops the selection.
                if (GetGemUnderMouse() && colFrom == (int)mouseAt.x && rowFrom == (int)mouseAt.y)
                {
                    hilight.transform.position = GridToVector(colFrom, rowFrom, 0);
                    hilight.SetActive(true);
                    swapGem = SelectState.Highlighted;
                }
                else
                {
                    swap = null;
                    swapGem = SelectState.None;
                }
            }
            //else if dragged off the gem
            else if (GetGemUnderMouse() && (colFrom != (int)mouseAt.x || rowFrom != (int)mouseAt.y))
            {
                // Dragging onto another cell switches to live shifting. The held gem is enlarged
                // and follows the pointer while ShiftGems previews where the others would go.
                swapGem = SelectState.Shifting;
                swap.transform.localScale = Vector3.one * (1 + adjGemScale) * 1.5f;
                ShiftGems();
            }
        }
        else if (swapGem == SelectState.Highlighted)
        {
            //wait for user to click on an adjacent gem to switch with current selection
            if (Input.GetMouseButtonDown(0) && GetGemUnderMouse())
            {
                if (colFrom == (int)mouseAt.x && rowFrom == (int)mouseAt.y)
                {
                    //clicked the gem agian. user selecting a different gem
                    hilight.SetActive(false);
                    swap = null;
                    swapGem = SelectState.None;
                }
                else
                {
                    //clicked a different gem
                    colTo = (int)mouseAt.x;
                    rowTo = (int)mouseAt.y;
                    swapGem = SelectState.Swapping;
                }
            }
        }
        else if (swapGem == SelectState.Swapping)
        {
            //wait for user to release mouse button
            if (Input.GetMouseButtonUp(0) && GetGemUnderMouse())
            {
                //are we still over the second selected gem?
                if (colTo == (int)mouseAt.x && rowTo == (int)mouseAt.y)
                {
                    //if swapped gems are adjacent to eachother
                    if (isValidMove(colFrom, rowFrom, colTo, rowTo))
                    {
                        // Only a valid move is performed; otherwise the first gem stays
                        // highlighted for another try.
                        hilight.SetActive(false);
                        swapGem = SelectState.None;
                        SwapGems();
                    }
                    else
                    {
                        swapGem = SelectState.Highlighted;
                    }
                }
                else
                {
                    //let the user select a different gem
                    swapGem = SelectState.Highlighted;
                }
            }
        }
        else if (swapGem == SelectState.Shifting)
        {
            //either mouse button is still being held down
            //or we missed a mouse up event on the board
            GetGemUnderMouse();
            // The result of GetGemUnderMouse is ignored here, so the target can lie off the board;
            // SwapGems and ShiftSwapGems reject such targets on release.
            colTo = (int)mouseAt.x;
            rowTo = (int)mouseAt.y;
            if (Input.GetMouseButton(0))
            {
                //apply shift to the board that the gem can currently enter
                if (isValidMove(colFrom, rowFrom, colTo, rowTo))
                {
                    ShiftGems();
                }
                //release the gems if they are held by the user outside of the board
                else
                {
                    // For an invalid target nothing is shown shifted: the held gem follows the
                    // pointer and the rest of its row and column float home.
                    swap.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition) + new Vector3(0, 0, 10f);
                    for (int i = 0; i < cols; ++i)
                    {
                        if (i == colFrom)
                        {
                            continue;
                        }
                        StartCoroutine(SmoothFloat(i, rowFrom, i, rowFrom));
                    }
                    for (int j = 0; j < rows; ++j)
                    {
                        if (j == rowFrom)
                        {
                            continue;
                        }
                        StartCoroutine(SmoothFloat(colFrom, j, colFrom, j));
                    }
                }
            }
            //shift gems to their new places and start processing the match
            else if (Input.GetMouseButtonUp(0))
            {
                // On release the gem returns to normal scale, and the move runs only if it is
                // valid. Moves longer than one cell become shifts when shifting is on; all others
                // are plain swaps.
                swapGem = SelectState.None;
                swap.transform.localScale = Vector3.one * (1 + adjGemScale);
                if (isValidMove(colFrom, rowFrom, colTo, rowTo))
                {
                    if ((shiftCol || shiftRow) && (Mathf.Abs(colTo - colFrom) > 1 || Mathf.Abs(rowTo - rowFrom) > 1))
                    {
                        //place the selected gem and shift the others to make room
                        if (ShiftSwapGems())
                        {
                            swap = null;
                        }
                        else
                        {
                            Debug.Log("ShiftSwapGems() from " + colFrom + ", " + rowFrom + " to " + colTo + ", " + rowTo + " was unsuccessful");
                        }
                    }
                    else
                    {
                        //swap with selected gem if button is released directly over it
                        if (SwapGems())
                        {
                            swap = null;
                        }
                        else
                        {
                            Debug.Log("SwapGems() from " + colFrom + ", " + rowFrom + " to " + colTo + ", " + rowTo + " was unsuccessful");
                        }
                    }
                }
                // Every gem in the source row and column snaps to its cell in gems, which the move
                // may have just rearranged. Clearing floating ends any SmoothFloat loop. The
                // column loop skips rowFrom because the row loop already handled that cell.
                for (int i = 0; i < cols; ++i)
                {
                    gems[i, rowFrom].GetComponent<BaseGem>().floating = false;
                    StartCoroutine(SnapBack(i, rowFrom, snapBoost));
                }
                for (int j = 0; j < rows; ++j)
                {
                    if (j == rowFrom)
                    {
                        continue;
                    }
                    gems[colFrom, j].GetComponent<BaseGem>().floating = false;
                    StartCoroutine(SnapBack(colFrom, j, snapBoost));
                }
            }
            else
            {
                // Neither held nor released this frame: the drag ends without a move, and the row
                // and column float back home.
                Debug.Log("missed mouse up event while 'shifting'");
                swapGem = SelectState.None;
                swap.transform.localScale = Vector3.one * (1 + adjGemScale);
                for (int i = 0; i < cols; ++i)
                {
                    StartCoroutine(SmoothFloat(i, rowFrom, i, rowFrom));
                }
                for (int j = 0; j < rows; ++j)
                {
                    if (j == rowFrom)
                    {
                        continue;
                    }
                    StartCoroutine(SmoothFloat(colFrom, j, colFrom, j));
                }
            }
        }
        else
        {
            Debug.Log("Unhandled user input state " + swapGem);
            Debug.Break();
        }
    }

    /// <summary>
    /// Preview only: it never changes gems, it just sets float targets through SmoothFloat. In
    /// shift mode the cells between source and target move one step toward the source, e.g. a drag
    /// from column 2 to 5 floats the gems of columns 3, 4 and 5 to 2, 3 and 4. Otherwise a target
    /// in the same row or column floats into the source cell and every other gem floats home.
    /// </summary>
    void ShiftGems()
    {
        colTo = (int)mouseAt.x;
        rowTo = (int)mouseAt.y;
        swap.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition) + new Vector3(0, 0, 10f);
        if ((shiftCol || shiftRow) && (Mathf.Abs(colTo - colFrom) > 1 || Mathf.Abs(rowTo - rowFrom) > 1))
        {
            int dirCol = colTo - colFrom;
            // Reduced to the sign of the difference: -1, 0 or 1.
            dirCol = (dirCol == 0) ? 0 : dirCol / Mathf.Abs(dirCol);
            int dirRow = rowTo - rowFrom;
            dirRow = (dirRow == 0) ? 0 : dirRow / Mathf.Abs(dirRow);
            if (dirCol == 0 && dirRow == 0)
            {
                //didn't move off of gem
                for (int i = 0; i < cols; ++i)
                {
                    StartCoroutine(SmoothFloat(i, rowFrom, i, rowFrom));
                }
                for (int j = 0; j < rows; ++j)
                {
                    if (j == rowFrom)
                    {
                        continue;
                    }
                    StartCoroutine(SmoothFloat(colFrom, j, colFrom, j));
                }
            }
            else if (dirCol == 0)
            {
                for (int i = 0; i < cols; ++i)
                {
                    if (i != colFrom)
                    {
                        StartCoroutine(SmoothFloat(i, rowFrom, i, rowFrom));
                    }
                }
                for (int j = 0; j < rows; ++j)
                {
                    if (j < Mathf.Min(rowFrom, rowTo) || j > Mathf.Max(rowFrom, rowTo))
                    {
                        StartCoroutine(SmoothFloat(colFrom, j, colFrom, j));
                    }
                    else if (j != rowFrom)
                    {
                        // Gems between source and target, the target included, float one row back
                        // toward the source.
                        StartCoroutine(SmoothFloat(colFrom, j, colFrom, j - dirRow));
                    }
                }
            }
            else if (dirRow == 0)
            {
                for (int j = 0; j < rows; ++j)
                {
                    if (j != rowFrom)
                    {
                        StartCoroutine(SmoothFloat(colFrom, j, colFrom, j));
                    }
                }
                for (int i = 0; i < cols; ++i)
                {
                    if (i < Mathf.Min(colFrom, colTo) || i > Mathf.Max(colFrom, colTo))
                    {
                        StartCoroutine(SmoothFloat(i, rowFrom, i, rowFrom));
                    }
                    else if (i != colFrom)
                    {
                        StartCoroutine(SmoothFloat(i, rowFrom, i - dirCol, rowFrom));
                    }
                }
            }
            else
            {
                // A diagonal target shifts nothing, so the whole row and column float home.
                for (int i = 0; i < cols; ++i)
                {
                    if (i == colFrom)
                    {
                        continue;
                    }
                    StartCoroutine(SmoothFloat(i, rowFrom, i, rowFrom));
                }
                for (int j = 0; j < rows; ++j)
                {
                    if (j == rowFrom)
                    {
                        continue;
                    }
                    StartCoroutine(SmoothFloat(colFrom, j, colFrom, j));
                }
            }
        }
        else
        {
            //swap in all other cases
            for (int i = 0; i < cols; ++i)
            {
                if (i == colFrom)
                {
                    continue;
                }
                else if (i == colTo && rowFrom == rowTo)
                {
                    StartCoroutine(SmoothFloat(i, rowFrom, colFrom, rowFrom));
                }
                else
                {
                    StartCoroutine(SmoothFloat(i, rowFrom, i, rowFrom));
                }
            }
            for (int j = 0; j < rows; ++j)
            {
                if (j == rowFrom)
                {
                    continue;
                }
                else if (j == rowTo && colFrom == colTo)
                {
                    StartCoroutine(SmoothFloat(colFrom, j, colFrom, rowFrom));
                }
                else
                {
                    StartCoroutine(SmoothFloat(colFrom, j, colFrom, j));
                }
            }
        }
    }

    /// <summary>
    /// Checks bounds and spends a move, then exchanges the two entries in gems before animating, so
    /// each coroutine moves the gem now stored at its cell. swap supplies the source gem. With no
    /// moves left it sets Ended and returns false.
    /// </summary>
    bool SwapGems()
    {
        if (colTo < 0 || rowTo < 0 || colTo >= cols || rowTo >= rows)
        {
            return false;
        }
        if (TakeMove())
        {
            state = GameState.Swapping;
            gems[colFrom, rowFrom] = gems[colTo, rowTo];
            gems[colTo, rowTo] = swap;
            //wrapping tiles are moved off one edge and back in from the other
            if (colTo == 0 && colFrom == cols - 1 && rowFrom == rowTo)
            {
                // Cells at opposite ends of a row or column animate as a wrap, leaving past the
                // near edge and coming back in from the far one. This path is picked by position
                // alone.
                StartCoroutine(SmoothMoveWrap(colFrom, rowFrom, true));
                StartCoroutine(SmoothMoveWrap(colTo, rowTo, true));
            }
            else if (colFrom == 0 && colTo == cols - 1 && rowFrom == rowTo)
            {
                StartCoroutine(SmoothMoveWrap(colFrom, rowFrom, true));
                StartCoroutine(SmoothMoveWrap(colTo, rowTo, true));
            }
            else if (rowTo == 0 && rowFrom == rows - 1 && colFrom == colTo)
            {
                StartCoroutine(SmoothMoveWrap(colFrom, rowFrom, true));
                StartCoroutine(SmoothMoveWrap(colTo, rowTo, true));
            }
            else if (rowFrom == 0 && rowTo == rows - 1 && colFrom == colTo)
            {
                StartCoroutine(SmoothMoveWrap(colFrom, rowFrom, true));
                StartCoroutine(SmoothMoveWrap(colTo, rowTo, true));
            }
            else
            {
                //vanilla move
                StartCoroutine(SmoothMove(colFrom, rowFrom));
                StartCoroutine(SmoothMove(colTo, rowTo));
            }
            return true;
        }
        else
        {
            Debug.Log("Tried to swap gems with " + status.movesRemain + " moves remaining");
            state = GameState.Ended;
            return false;
        }
    }

    /// <summary>
    /// Moves the held gem along its row or column and slides every gem in between one step back
    /// toward the source. The target must be on the board, in line with the source and different
    /// from it. Only gems changes here; the SnapBack calls that UserInput starts right after
    /// animate the result.
    /// </summary>
    bool ShiftSwapGems()
    {
        if (colTo < 0 || rowTo < 0 || colTo >= cols || rowTo >= rows)
        {
            return false;
        }
        if (colTo != colFrom && rowTo != rowFrom)
        {
            return false;
        }
        if (colTo == colFrom && rowTo == rowFrom)
        {
            return false;
        }
        if (TakeMove())
        {
            state = GameState.Swapping;
            int dirCol = colTo - colFrom;
            dirCol = (dirCol == 0) ? 0 : dirCol / Mathf.Abs(dirCol);
            int dirRow = rowTo - rowFrom;
            dirRow = (dirRow == 0) ? 0 : dirRow / Mathf.Abs(dirRow);
            if (dirCol != 0)
            {
                // E.g. from colFrom 1 to colTo 4: columns 2, 3 and 4 move into 1, 2 and 3, then
                // the held gem goes into column 4.
                for (int i = colFrom; i != colTo; i += dirCol)
                {
                    gems[i, rowFrom] = gems[i + dirCol, rowFrom];
                }
            }
            else if (dirRow != 0)
            {
                for (int j = rowFrom; j != rowTo; j += dirRow)
                {
                    gems[colFrom, j] = gems[colFrom, j + dirRow];
                }
            }
            else
            {
                Debug.Log("tried ShiftSwapGems() from selected to selected");
                return false;
            }
            gems[colTo, rowTo] = swap;
            return true;
        }
        else
        {
            Debug.Log("Tried to swap gems with " + status.movesRemain + " moves remaining");
            state = GameState.Ended;
            return false;
        }
    }

    /// <summary>
    /// Maps the pointer through the camera into grid cells and stores them in mouseAt, which
    /// callers read even when this returns false.
    /// </summary>
    bool GetGemUnderMouse()
    {
        mouseAt = Input.mousePosition;
        mouseAt = VectorToGrid(Camera.main.ScreenToWorldPoint(mouseAt));
        // Off the board, wrapping maps the pointer to the opposite edge column, and the opposite
        // edge row. A pointer still off the board is over no gem.
        if (mouseAt.x < 0 || mouseAt.x >= cols || mouseAt.y < 0 || mouseAt.y >= rows)
        {
            if (wrapCols)
            {
                if (mouseAt.x < 0)
                {
                    mouseAt.x = cols - 1;
                }
                else if (mouseAt.x >= cols)
                {
                    mouseAt.x = 0;
                }
            }
            if (wrapRows)
            {
                if (mouseAt.y < 0)
                {
                    mouseAt.y = rows - 1;
                }
                else if (mouseAt.y >= rows)
                {
                    mouseAt.y = 0;
                }
            }
            if (mouseAt.x < 0 || mouseAt.x >= cols || mouseAt.y < 0 || mouseAt.y >= rows)
            {
                return false;
            }
        }
        return true;
    }


    /// <summary>
    /// Runs only in Processing. It scans rows, then columns, for runs of three or more gems of one
    /// type, scoring them and deactivating their gems. Then, per column, it destroys inactive gems,
    /// drops the rest into the gaps and spawns replacements. Last, it may march the board down a
    /// row. Starting any drop sets Dropping, so Update waits for it.
    /// </summary>
    void ProcessGems()
    {
        if (state != GameState.Processing)
        {
            return;
        }
        // Processing expects no running animation; a gem still tagged Moving pauses the editor.
        if (GameObject.FindGameObjectsWithTag("Moving").Length > 0)
        {
            Debug.Log("found " + GameObject.FindGameObjectsWithTag("Moving").Length + " moving objects");
            Debug.Break();
        }
        int i, j, k, a;
        for (j = 0; j < rows; ++j)
        {
            //-2 at rows check to leave room for matching the remaining 3 in a row
            for (i = 0; i < cols - 2;)
            {
                if (gems[i, j] == null)
                {
                    ++i;
                    continue;
                }
                else if (gems[i, j].tag != "Gem")
                {
                    //still falling
                    Debug.Break();
                    ++i;
                    continue;
                }
                a = gems[i, j].GetComponent<BaseGem>().GetGemType();
                k = 1;
                // Extends the run while the next cell holds the same type. E.g. types A A A B from
                // column 0 give k 3, columns 0 to 2 are cleared, and the scan resumes at column 3.
                while (i + k < cols
                    && gems[i + k, j] != null
                    && a == gems[i + k, j].GetComponent<BaseGem>().GetGemType()
                    )
                {
                    if (gems[i + k, j].tag != "Gem")
                    {
                        //don't match falling blocks
                        i += k;
                        continue;
                    }
                    else
                    {
                        k += 1;
                    }
                }
                if (k > 2)
                {
                    AddScore(k);
                    AddMoves(k - 2);
                    for (a = 0; a < k; ++a)
                    {
                        // Gems are only deactivated here, not removed, so the column scan still
                        // sees them, and a gem shared by a row run and a column run scores in
                        // both.
                        gems[i + a, j].SetActive(false);
                    }
                }
                i += k;
            }
        }
        for (i = 0; i < cols; ++i)
        {
            //-2 at rows check to leave room for matching the remaining 3 in a row
            for (j = 0; j < rows - 2;)
            {
                if (gems[i, j] == null)
                {
                    ++j;
                    continue;
                }
                else if (gems[i, j].tag != "Gem")
                {
                    //still falling
                    ++j;
                    continue;
                }
                a = gems[i, j].GetComponent<BaseGem>().GetGemType();
                k = 1;
                while (j + k < rows
                    && gems[i, j + k] != null
                    && a == gems[i, j + k].GetComponent<BaseGem>().GetGemType()
                    )
                {
                    if (gems[i, j + k].tag != "Gem")
                    {
                        //don't match falling blocks
                        j += k;
                        continue;
                    }
                    else
                    {
                        k += 1;
                    }
                }
                if (k > 2)
                {
                    AddScore(k);
                    AddMoves(k - 2);
                    for (a = 0; a < k; ++a)
                    {
                        gems[i, j + a].SetActive(false);
                    }
                }
                j += k;
            }
        }
        // tmp counts the gems destroyed so far in this column while scanning upward from row 0.
        for (i = 0; i < cols; ++i)
        {
            int tmp = 0;
            for (j = 0; j < rows; ++j)
            {
                //logic for the object above the space that was just matched to 
                //either go into the space or tell the place below it that it's a gap to be filled
                //empty space, try to push down anything above it
                if (gems[i, j] == null)
                {
                    // An empty cell already present pulls the gem directly above it down one row.
                    if (j + 1 < rows && gems[i, j + 1] != null)
                    {
                        state = GameState.Dropping;
                        gems[i, j] = gems[i, j + 1];
                        gems[i, j + 1] = null;
                        StartCoroutine(SmoothMove(i, j));
                    }
                }
                //gem is completely faded out, destroy it
                else if (!gems[i, j].activeSelf)
                {
                    Destroy(gems[i, j]);
                    gems[i, j] = null;
                    tmp++;
                }
                //gap below a gem, slide it down
                else if (tmp > 0)
                {
                    state = GameState.Dropping;
                    if (continuousDetection)
                    {
                        // Only one row per pass; the empty cell left behind is filled on later
                        // passes.
                        gems[i, j - 1] = gems[i, j];
                        gems[i, j] = null;
                        StartCoroutine(SmoothMove(i, j - 1));
                    }
                    else
                    {
                        // Each surviving gem above a gap drops by the number of gaps counted below
                        // it. E.g. with rows 1 and 2 cleared, row 3 moves to 1 and row 4 to 2.
                        gems[i, j - tmp] = gems[i, j];
                        gems[i, j] = null;
                        StartCoroutine(SmoothMove(i, j - tmp));
                    }
                }
            }
            if (continuousDetection)
            {
                //normally spawn new gem above the board if nothing is there
                if (gems[i, rows - 1] == null)
                {
                    // At most one new gem per column per pass, started one cell above the top row.
                    NewGem(i, rows - 1);
                    gems[i, rows - 1].transform.position += new Vector3(0, height, 0);
                    StartCoroutine(SmoothMove(i, rows - 1));
                    state = GameState.Dropping;
                }
            }
            else
            {
                //space each generated gem by the number of gaps between them
                for (j = rows - tmp; j < rows; ++j)
                {
                    // Refills the top tmp rows, each raised tmp cells, so the new gems start
                    // stacked above the board and fall together. E.g. tmp 2 on a 5-row board fills
                    // rows 3 and 4, starting from the heights of rows 5 and 6.
                    NewGem(i, j);
                    gems[i, j].transform.position += new Vector3(0, tmp * height, 0);
                    StartCoroutine(SmoothMove(i, j));
                    state = GameState.Dropping;
                }
            }
        }
        if (march < marchCount && marchDrop)
        {
            // The march waits for a pass that started no drop. It then removes row 0 in every
            // column, moves every gem down one row and adds a new top row.
            if (state != GameState.Dropping)
            {
                marchDrop = false;
                marchCount = 0;
                for (i = 0; i < cols; ++i)
                {
                    Destroy(gems[i, 0]);
                    gems[i, 0] = null;
                    for (j = 1; j < rows; ++j)
                    {
                        gems[i, j - 1] = gems[i, j];
                        StartCoroutine(SmoothMove(i, j - 1));
                    }
                    NewGem(i, rows - 1);
                    gems[i, rows - 1].transform.position += new Vector3(0, height, 0);
                    StartCoroutine(SmoothMove(i, rows - 1));
                }
                state = GameState.Dropping;
            }
        }
    }

    protected virtual void NewGem(int col, int row)
    {
        // Caps the type count so Random.Range stays inside gemPrefabs.
        if (numPrefabs > gemPrefabs.Length)
        {
            numPrefabs = gemPrefabs.Length;
        }
        int type = UnityEngine.Random.Range(0, numPrefabs);
        swap = gemPrefabs[type];
        swap = Instantiate(swap);
        swap.transform.parent = transform;
        // The Gem tag marks a gem at rest: SmoothMove, SnapBack and ProcessGems skip gems tagged
        // otherwise.
        swap.tag = "Gem";
        swap.GetComponent<SpriteRenderer>().sortingLayerName = "Gems";
        swap.transform.position = GridToVector(col, row, 0);
        // Same rotation as the camera in _Start, which keeps gems upright on screen.
        if (enterFrom == BoardSide.Right)
        {
            swap.transform.Rotate(0.0f, 0.0f, 90.0f);
        }
        else if (enterFrom == BoardSide.Bottom)
        {
            swap.transform.Rotate(0.0f, 0.0f, 180.0f);
        }
        else if (enterFrom == BoardSide.Left)
        {
            swap.transform.Rotate(0.0f, 0.0f, 270.0f);
        }
        gems[col, row] = swap;
        gems[col, row].transform.localScale += new Vector3(adjGemScale, adjGemScale, 0.0f);
        swap = null;
    }

    /// <summary>
    /// Visual float of the gem at gems[i, j] toward cell (a, b), used for drag previews. The target
    /// lives on the gem's BaseGem, so a second call while the gem floats only retargets the running
    /// loop. The loop ends once the gem rests at the target for a frame, or when UserInput clears
    /// floating on release. It leaves moving untouched, so Update never waits for it.
    /// </summary>
    IEnumerator SmoothFloat(int i, int j, int a, int b)
    {
        gems[i, j].GetComponent<BaseGem>().iFloat = a;
        gems[i, j].GetComponent<BaseGem>().jFloat = b;
        if (gems[i, j].GetComponent<BaseGem>().floating)
        {
            //gem is already being shifted. update the destination to float to
            yield break;
        }
        gems[i, j].GetComponent<BaseGem>().floating = true;
        Vector3 tmp = gems[i, j].transform.position;
        do
        {
            Vector3 dst = GridToVector(gems[i, j].GetComponent<BaseGem>().iFloat, gems[i, j].GetComponent<BaseGem>().jFloat, 0);
            if (gems[i, j].transform.position != dst)
            {
                //keep floating to the destination
                gems[i, j].transform.position = Vector3.MoveTowards(
                    gems[i, j].transform.position,
                    dst,
                    gemSpeed * 2.0f * Time.deltaTime);
            }
            else if (tmp == gems[i, j].transform.position)
            {
                //we've stopped moving and are at our destination
                gems[i, j].GetComponent<BaseGem>().floating = false;
            }
            tmp = gems[i, j].transform.position;
            yield return null;
        } while (gems[i, j].GetComponent<BaseGem>().floating);
        if (gems[i, j].GetComponent<BaseGem>().floating)
        {
            //interupted by snapback
            gems[i, j].GetComponent<BaseGem>().floating = false;
        }
    }

    /// <summary>
    /// Slides the gem at gems[i, j] to that cell's world position, tagging it Moving and counting
    /// it in moving meanwhile. It stops on arrival, or on a frame with no progress, and then snaps
    /// to the cell. A gem not tagged Gem, including one already moving, is left to the animation
    /// already running.
    /// </summary>
    IEnumerator SmoothMove(int i, int j)
    {
        if (gems[i, j].tag != "Gem")
        {
            //gem is destroyed
            yield break;
        }
        gems[i, j].tag = "Moving";
        moving++;
        Vector3 tmp = gems[i, j].transform.position;
        Vector3 dst = GridToVector(i, j, 0);
        do
        {
            tmp = gems[i, j].transform.position;
            gems[i, j].transform.position = Vector3.MoveTowards(
                gems[i, j].transform.position,
                dst,
                gemSpeed * Time.deltaTime);
            yield return null;
        } while (gems[i, j].transform.position != dst && gems[i, j].transform.position != tmp);
        gems[i, j].transform.position = dst;
        moving--;
        gems[i, j].tag = "Gem";
    }

    /// <summary>
    /// Same as SmoothMove but at vel times the speed; UserInput passes snapBoost.
    /// </summary>
    IEnumerator SnapBack(int i, int j, float vel)
    {
        if (gems[i, j].tag != "Gem")
        {
            //gem is destroyed
            yield break;
        }
        gems[i, j].tag = "Moving";
        moving++;
        Vector3 tmp = gems[i, j].transform.position;
        Vector3 dst = GridToVector(i, j, 0);
        do
        {
            tmp = gems[i, j].transform.position;
            gems[i, j].transform.position = Vector3.MoveTowards(
                gems[i, j].transform.position,
                dst,
                vel * gemSpeed * Time.deltaTime);
            yield return null;
        } while (gems[i, j].transform.position != dst && gems[i, j].transform.position != tmp);
        gems[i, j].transform.position = dst;
        moving--;
        gems[i, j].tag = "Gem";
    }

    /// <summary>
    /// Two-phase wrap move. With needWrap true the gem starts from its old position and slides one
    /// cell past the edge it leaves. A second call with needWrap false then places it one cell
    /// beyond the opposite edge and slides it in. moving rises once in the first phase and falls
    /// once in the second. E.g. with 9 columns, moving column 8 to column 0, the gem slides right
    /// past column 8, reappears left of column 0 and slides right into it.
    /// </summary>
    IEnumerator SmoothMoveWrap(int i, int j, bool needWrap)
    {
        if ((gems[i, j].tag != "Gem") && needWrap)
        {
            //gem is destroyed
            yield break;
        }
        gems[i, j].tag = "Moving";
        if (needWrap)
        {
            moving++;
        }

        Vector3 tmp = gems[i, j].transform.position;
        Vector3 dst = GridToVector(i, j, 0);
        if (needWrap)
        {
            // A gem that changes rows wraps from top to bottom (or back), and leaves by its edge.
            if (tmp.y != dst.y)
            {
                // A change of row means a vertical wrap: the gem bound for row 0 rises past the
                // top, and the gem bound for the top row sinks below the bottom.
                dst = tmp + new Vector3(0, (j == 0) ? height : -height, 0);
            }
            else if (i == 0)
            {
                dst = tmp + new Vector3(width, 0, 0);
            }
            else if (i == cols - 1)
            {
                dst = tmp - new Vector3(width, 0, 0);
            }
        }
        else {
            // The second phase starts the gem one cell beyond the edge opposite its exit, e.g.
            // below row 0 for a gem bound for row 0.
            if (tmp.y != dst.y)
            {
                gems[i, j].transform.position = dst - new Vector3(0, (j == 0) ? height : -height, 0);
            }
            else if (i == 0)
            {
                gems[i, j].transform.position = dst - new Vector3(width, 0, 0);
            }
            else
            {
                gems[i, j].transform.position = dst + new Vector3(width, 0, 0);
            }
        }

        do
        {
            tmp = gems[i, j].transform.position;
            gems[i, j].transform.position = Vector3.MoveTowards(
                gems[i, j].transform.position,
                dst,
                gemSpeed * Time.deltaTime);
            yield return null;
        } while (gems[i, j].transform.position != dst && gems[i, j].transform.position != tmp);
        if (needWrap)
        {
            StartCoroutine(SmoothMoveWrap(i, j, false));
        }
        else
        {
            gems[i, j].transform.position = dst;
            moving--;
            gems[i, j].tag = "Gem";
        }
    }

    /// <summary>
    /// Cell to world position: with width 2.15 and 9 columns, offset.x is -8.6, so column 4 lands
    /// at x 0.
    /// </summary>
    protected Vector3 GridToVector(int i, int j, int k)
    {
        float x = i * width + offset.x;
        float y = j * height + offset.y;
        return new Vector3(x, y, k);
    }

    /// <summary>
    /// World position to nearest cell by rounding; the result can lie off the board. E.g. x 1.0
    /// with the offsets above gives (1.0 + 8.6) / 2.15, about 4.47, so column 4.
    /// </summary>
    protected Vector3 VectorToGrid(Vector3 vector)
    {
        int i = Mathf.RoundToInt((vector.x - offset.x) / width);
        int j = Mathf.RoundToInt((vector.y - offset.y) / height);
        return new Vector3(i, j, 0);
    }

    //method to start a new branch of the gem game
    protected virtual void StartNewBranch(string branch)
    {
        // The scene name is the branch with Gems appended. The manager's level, score and branch
        // are reset so the new scene's _Start picks them up, provided its trunk matches.
        Debug.Log("Start new branch: " + branch);
        //getting the scene name for the branch scene
        string scene = branch + "Gems";
        if (manager != null)
        {
            //reset current status to default when playing a new branch (except highscore of course)
            manager.currStatus.level = 1;
            manager.currStatus.score = 0;
            manager.currStatus.branch = branch;
        }
        //load the next game scene
        SceneManager.sceneLoaded += OnGameLoaded;
        // The handler is attached before loading so it catches the new scene's sceneLoaded event.
        SceneManager.LoadSceneAsync(scene);
    }

    //method to take care of the asynchronous loading and unloading of the game base menu scene.
    private void OnGameLoaded(Scene scene, LoadSceneMode mode)
    {
        // Detaches itself first so it runs for one load only, then makes the loaded scene active;
        // an additive load also unloads the menu scene.
        SceneManager.sceneLoaded -= OnGameLoaded;
        Debug.Log(scene.isLoaded);
        SceneManager.SetActiveScene(scene);
        if (mode == LoadSceneMode.Additive)
        {
            SceneManager.UnloadSceneAsync("Scenes/GameMenu");
        }

    }
}
