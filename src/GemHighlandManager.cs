/*
 * Sets up GemManager for the Highland trunk, where a level ends after movesPerLevel moves and the
 * next-level text counts remaining moves.
 */
using UnityEngine;

public class GemHighlandManager : GemManager {

	protected override void _SetTrunk() {
		trunk = GameTrunk.Highland;
	}

	protected override void _SetBranch() {
		branch = "Default";
	}
	
	protected override void SetMovesTaken(int movesTaken) {
		base.SetMovesTaken(movesTaken);
		SetNextLevelText(movesPerLevel - status.movesUsed);
	}

	protected override bool isLevelEnded() {
		if (status.movesUsed >= movesPerLevel) return true;
		return false;
	}

}
