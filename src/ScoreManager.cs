/*
 * Shows the high-score table. Start finds the GameManager, makes a local ten-entry array, and
 * appends each GameManager high-score row to four column texts. Other helpers seed the local array
 * with defaults and store it in PlayerPrefs, one key set per index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour {

	public Text RankText, LevelText, AreaText, ScoreText;

	GameManager manager;
	GameStatus[] highScores;

	// Use this for initialization
	void Start () {
		manager = FindObjectOfType (typeof(GameManager)) as GameManager;

		highScores = new GameStatus[10];

		DisplayScores ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void _initPrefs () {
		for (int i = 0; i < highScores.Length; i++) {
			// Slot 0 gets level 20 and score 8000+400+20 = 8420 with 420 moves used; slot 9 gets
			// level 11 and score 1463.
			int level = 20 - i;
			int nextlevel = (level * level * level) + (level * level) + level;
			int nextsublevel = level * level + level;
			highScores [i] = new GameStatus (nextlevel, level, 0, nextsublevel, GameTrunk.Classic, "Default");
		}
	}

	void DisplayScores() {
		if (manager == null) {
			return;
		}
		for (int i = 0; i < manager.highScores.Length; i++) {
			// Each row is appended on a new line after any text already in the field, so row i
			// lines up across all four columns.
			RankText.text += "\n" + (i + 1);
			LevelText.text += "\n" + manager.highScores [i].level;
			AreaText.text += "\n" + manager.highScores [i].trunk + ":" + manager.highScores [i].branch;
			ScoreText.text += "\n" + manager.highScores [i].score;
		}
	}

	// Save the player settings and progress using Unity PlayerPrefs
	void SavePrefs() {

		PlayerPrefs.SetString ("version", Application.version);

		// The count is stored so that loading can stop at the last saved entry.
		PlayerPrefs.SetInt ("numScores", highScores.Length);
		for (int i = 0; i < highScores.Length; i++) {
			PlayerPrefs.SetInt ("score" + i, highScores[i].score);
			PlayerPrefs.SetInt ("level" + i, highScores[i].level);
			PlayerPrefs.SetInt ("remain" + i, highScores[i].movesRemain);
			PlayerPrefs.SetInt ("used" + i, highScores[i].movesUsed);
			PlayerPrefs.SetInt ("trunk" + i, (int)highScores[i].trunk);
			PlayerPrefs.SetString ("branch" + i, highScores[i].branch);
		}

	}

	// only load our scores if our version data matches our preferences
	void LoadPrefs() {
		string old = PlayerPrefs.GetString ("version");
		// Saved scores are read only when they were written by the same application version;
		// otherwise the array is left as it is.
		if (old == Application.version) {
			_LoadPrefs ();
		} else { // different version

		}

	}

	void _LoadPrefs() {
		int nScores = PlayerPrefs.GetInt ("numScores");
		// Reads no more than the smaller of the stored count and the array length. Missing keys
		// read as 0, and entries with a zero score or level leave their slot unchanged.
		for (int i = 0; i < nScores && i < highScores.Length; i++) {
			int i_score = PlayerPrefs.GetInt("score" + i);
			int i_level = PlayerPrefs.GetInt("level" + i);
			int i_remain = PlayerPrefs.GetInt("remain" + i);
			int i_used = PlayerPrefs.GetInt("used" + i);
			GameTrunk i_trunk = (GameTrunk)PlayerPrefs.GetInt("trunk" + i);
			string i_branch = PlayerPrefs.GetString ("branch" + i);

			if (i_score > 0 && i_level > 0) {
				highScores [i] = new GameStatus (i_score, i_level, i_remain, i_used, i_trunk, i_branch);
			}

		}

	}


}
