/*
 * Runs the main menu. Start finds the GameManager, wires each button, sets the difficulty dropdown
 * and the Resume state, and builds one start button per GameTrunk. Panels are swapped by toggling
 * which one is active. Reset actions run as coroutines that open the confirm panel and poll the
 * shared confirmed field each frame until a button answers. Starting, resuming or showing scores
 * loads a scene by name and makes it active through a one-shot sceneLoaded handler. Each
 * GameManager use is skipped when none was found.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour {

	public Button btnStartGame, btnHighScores, btnResumeGame, btnConfig, btnAbout;
	public Button btnResetAll, btnResetScores;
	public GameObject gameLoadPanel, gameAboutPanel, gameConfigPanel, gameMenuPanel;
	public GameObject messagePanel, confirmPanel;
	public Button gameLoadPrefab;
	public Canvas mainCanvas;
	public Text MessageText, ConfirmText;
	public Button btnConfirmOk, btnConfirmCancel;
	public Dropdown difficultyDropdown;

	GameManager manager;

	/// <summary>
	/// -1 means no answer yet, 1 yes and 0 no; RequestYes and RequestNo set it, and ShowRequester
	/// and CloseRequester put it back to -1.
	/// </summary>
	public int confirmed = -1;

	// Use this for initialization
	void Start () {
		manager = FindObjectOfType (typeof(GameManager)) as GameManager;
		btnStartGame.onClick.AddListener (ShowSelectGame);
		btnHighScores.onClick.AddListener (ShowHighScores);
		btnResumeGame.onClick.AddListener (ResumeGame);
		btnAbout.onClick.AddListener (ShowAboutGame);
		btnConfig.onClick.AddListener (ShowConfigGame);
		btnResetAll.onClick.AddListener (ResetGameAll);
		btnResetScores.onClick.AddListener (ResetGameScores);
		btnConfirmOk.onClick.AddListener (RequestYes);
		btnConfirmCancel.onClick.AddListener (RequestNo);

		if(manager != null) {
			difficultyDropdown.value = (int)manager.difficulty;
		}

		// Resume is offered only when the saved current game has passed level 1.
		if (manager != null && manager.currStatus.level > 1) {
			btnResumeGame.interactable = true;
		} else {
			btnResumeGame.interactable = false;
		}

		Text _text = gameAboutPanel.GetComponentInChildren<Text> ();
		_text.text += "\n\nVersion: " + Application.version;

		SetupSelectGame ();

	}

	// Update is called once per frame
	void Update () {
	
	}

	void RequestYes() {
		confirmed = 1;
	}
	void RequestNo() {
		confirmed = 0;
	}

	void ShowRequester(string msg) {
		confirmed = -1;
		ConfirmText.text = msg;
		confirmPanel.SetActive (true);
	}

	void CloseRequester() {
		confirmed = -1;
		ConfirmText.text = string.Empty;
		confirmPanel.SetActive (false);
	}

	/// <summary>
	/// Callers start this as its own coroutine, so the requester closes at once while the message
	/// stays up for the given seconds.
	/// </summary>
	IEnumerator ShowMessage(string msg, float seconds) {
		MessageText.text = msg;
		messagePanel.SetActive (true);
		yield return new WaitForSeconds (seconds);
		MessageText.text = string.Empty;
		messagePanel.SetActive (false);
	}

	void ResetGameAll() {
		StartCoroutine (_ResetGameAll ());
	}
	IEnumerator _ResetGameAll() {
		if (manager == null) {
			yield break;
		}
		ShowRequester ("Delete all saved data? Ragui will be like it was when first installed.");
		// Waits frame by frame, with the panel open, until one of the two buttons answers.
		while (confirmed < 0) {
			yield return null;
		}
		if (confirmed == 1) {
			// Reopening the requester resets confirmed to -1, so the first yes does not also
			// answer the second question.
			CloseRequester ();
			ShowRequester ("Are you really, really sure?");
			while (confirmed < 0) {
				yield return null;
			}
			if (confirmed == 1) {
				// The message shows only when GameManager reports that the reset succeeded.
				if(manager.ResetGameAll()) {
					StartCoroutine(ShowMessage("All game data has been removed", 2.0f));
				}

			}
		}
		// Reached on yes and on no alike, so the panel always closes once a manager exists.
		CloseRequester ();
	}

	void ResetGameScores() {
		StartCoroutine (_ResetGameScores ());
	}
	IEnumerator _ResetGameScores() {
		if (manager == null) {
			yield break;
		}
		ShowRequester ("Delete all saved scores?");
		while (confirmed < 0) {
			yield return null;
		}
		if (confirmed == 1) {
			if(manager.ResetGameScores()) {
				StartCoroutine(ShowMessage("High scores have been reset", 2.0f));
			}
		}
		CloseRequester ();
	}

	public void ShowMainMenu() {
		gameAboutPanel.SetActive (false);
		gameLoadPanel.SetActive (false);
		gameConfigPanel.SetActive (false);
		gameMenuPanel.SetActive (true);
	}
	void SetupSelectGame() {
		int i = 0;
		foreach (GameTrunk trunk in System.Enum.GetValues(typeof(GameTrunk))) {
			Button btnLoadGame = Instantiate(gameLoadPrefab);
			btnLoadGame.GetComponentInChildren<Text> ().text = trunk.ToString ();
			btnLoadGame.transform.parent = gameLoadPanel.transform;
			btnLoadGame.transform.localScale = new Vector3 (1, 1, 1);
			// Buttons run downward from 425 above the canvas centre in steps of 94: index 3 sits
			// at +143, and the tenth trunk at -421.
			btnLoadGame.transform.position = new Vector3 (mainCanvas.transform.position.x, mainCanvas.transform.position.y + 425.0f - 94 * i, mainCanvas.transform.position.z);
			// The foreach variable is fresh for each iteration, so each button starts its own
			// trunk.
			btnLoadGame.onClick.AddListener (() => {
				StartNewGame(trunk);
			});
			btnLoadGame.gameObject.SetActive (true);

			// Without a GameManager, the button keeps whatever interactable state the prefab has.
			if(manager != null) {
				if(manager.isTrunkAvailable(trunk)) {
					btnLoadGame.interactable = true;
				} else {
					btnLoadGame.interactable = false;
				}
			}

			i += 1;
		}
	}
	void CloseSelectGame() {
		gameLoadPanel.SetActive (false);
		gameMenuPanel.SetActive (true);
	}
	void ShowSelectGame() {
		gameLoadPanel.SetActive (true);
		gameMenuPanel.SetActive (false);
	}
	void CloseAboutGame() {
		gameAboutPanel.SetActive (false);
		gameMenuPanel.SetActive (true);
	}
	void ShowAboutGame() {
		gameAboutPanel.SetActive (true);
		gameMenuPanel.SetActive (false);
	}
	void ShowConfigGame() {
		gameConfigPanel.SetActive (true);
		gameMenuPanel.SetActive (false);
	}
	void StartNewGame(GameTrunk trunk) {
		Debug.Log ("Start New Game");
		// load game scene
		string sceneName = trunk.ToString () + "Gems";
		if (manager != null) {
			manager.ResetCurrentGame(); // reset our current game status
		}
		// Subscribed just before loading and removed in OnGameLoaded, so the handler acts on one
		// load only.
		SceneManager.sceneLoaded += OnGameLoaded;
		SceneManager.LoadSceneAsync (sceneName);
	}
	public void SetDifficulty(int i) {
		if (manager == null) {
			return;
		}
		// The int is taken as a Difficulty by its number (0 Easy, 1 Average, 2 Hard) and saved at
		// once.
		manager.difficulty = (Difficulty)i;
		manager.SavePrefs ();
	}
	void OnGameLoaded(Scene scene, LoadSceneMode mode) {
		SceneManager.sceneLoaded -= OnGameLoaded;
		Debug.Log (scene.isLoaded);
		SceneManager.SetActiveScene (scene);
		// LoadSceneAsync without a mode loads as Single, so this unload runs only for additive
		// loads.
		if (mode == LoadSceneMode.Additive) {
			SceneManager.UnloadSceneAsync ("Scenes/GameMenu");
		}
	}
	void ShowHighScores() {
		// show high scores
		Debug.Log ("Show High Scores");
		SceneManager.sceneLoaded += OnGameLoaded;
		SceneManager.LoadSceneAsync ("Scenes/HighScores");
	}
	void ResumeGame() {
		Debug.Log ("Resume Game");
		// load game scene
		string sceneName = "Scenes/ClassicGems";
		if (manager != null) {
			// A game on a branch goes on in that branch's scene, as GemManager.StartNewBranch names it.
			sceneName = (manager.currStatus.branch == "Default" ? manager.currStatus.trunk.ToString () : manager.currStatus.branch) + "Gems";
		}
		SceneManager.sceneLoaded += OnGameLoaded;
		SceneManager.LoadSceneAsync (sceneName);
	}
	void ShowAbout() {
	}
	void ShowConfig() {
	}
	/// <summary>
	/// Loads a scene with activation held back; Unity stops progress at 0.9 until
	/// allowSceneActivation is set, which happens here only while a key is held.
	/// </summary>
	IEnumerator LoadScene(string sceneName, LoadSceneMode mode) {

		// yield return null - wait until the next frame to ensure that UI activated before loading scene
		yield return null;

		// Begin to load the Scene you specify
		AsyncOperation _async = SceneManager.LoadSceneAsync (sceneName, mode);

		// Once the Scene loads, you can start other stuff
		_async.allowSceneActivation = false; // deactivate the Scene while we load level

		while(!_async.isDone) {
			// Scales load progress to 0–1, so a raw 0.45 logs as 50%.
			float progress = Mathf.Clamp01(_async.progress / 0.9f);
			Debug.Log("Loading progress: " + (progress * 100) + "%");
			//Check if the load has finished
			if(_async.progress >= 0.9f) {
				Debug.Log("Press a key to start");
				if(Input.anyKey) {
					_async.allowSceneActivation = true;
				}
			}
			yield return null;
		}

		// after finished loading, if mode is single, unload self scene
		if (mode == LoadSceneMode.Single) {
			SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene().name);
		}
	}

}
