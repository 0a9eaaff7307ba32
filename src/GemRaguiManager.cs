/*
 * Plays the classic gem game under the "Ragui" branch. A level-up can first unlock the Sharp or
 * Planetes trunk once the score passes a threshold, announce it and wait levelUpDelay, then start
 * the base level-up. Scoring grows with the cube of each match size.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GemRaguiManager : GemClassicManager {

	public int scoreMult = 5;

	protected override void _SetBranch() {
		branch = "Ragui";
	}

	override protected IEnumerator LevelUp() {
		if (manager != null) {
			// The first matching unlock wins, so a score past 3000 on one call only unlocks Sharp;
			// Planetes waits for a later level-up.
			if (status.branch == "Ragui" && status.score > 1000 && !manager.isUnlocked [(int)GameTrunk.Sharp]) {
				manager.isUnlocked [(int)GameTrunk.Sharp] = true;
				AnnounceText.text = "UNLOCKED SHARP!";
				yield return new WaitForSeconds (levelUpDelay);

			} else if (status.branch == "Ragui" && status.score > 3000 && !manager.isUnlocked [(int)GameTrunk.Planetes]) {
				manager.isUnlocked [(int)GameTrunk.Planetes] = true;
				AnnounceText.text = "UNLOCKED PLANETES!";
				yield return new WaitForSeconds (levelUpDelay);

			}
		}
		StartCoroutine (base.LevelUp ());
	}

	protected override void AddScore(int add) {
		// A zero or negative amount leaves the score unchanged.
		if (add > 0) {
			if (manager != null) {
				add += (int)manager.difficulty;
			}
			// Example: a match of 3 on Average (1) becomes 4, so at level 2 the score gains 2 × 5
			// × 64 = 640.
			SetScore(status.score + status.level * scoreMult * (add * add * add));
		}
	}


}
