/*
 * Sets up GemManager for the Lowland trunk, where levels end on cumulative score: level L needs
 * scorePerLevel*L*(L+1)/2, so with 500 level 1 needs 500 and level 2 needs 1500.
 */
using UnityEngine;

public class GemLowlandManager : GemManager {
	public int scorePerLevel = 500;

	protected override void _SetTrunk() {
		trunk = GameTrunk.Lowland;
	}

	protected override void _SetBranch() {
		branch = "Default";
	}
	
	protected override void SetScore(int score) {
		base.SetScore(score);
		int nextScore = (scorePerLevel * (status.level * status.level + status.level)) / 2 - status.score;
		if (nextScore < 0) nextScore = 0;
		SetNextLevelText(nextScore);
	}

	protected override bool isLevelEnded() {
		if (status.score >= (scorePerLevel * (status.level * status.level + status.level) / 2)) {
			return true;
		}
		return false;
	}
	
	protected override void InitLevel() {
		int nextScore = (scorePerLevel * (status.level * status.level + status.level)) / 2 - status.score;
		if (nextScore < 0) nextScore = 0;
		SetNextLevelText(nextScore);
		base.InitLevel();
	}


}
