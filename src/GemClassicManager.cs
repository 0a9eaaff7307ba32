/*
 * Classic-trunk rules on top of GemManager: a level ends when the moves used reach movesPerLevel,
 * and level-ups in the Default branch can unlock other trunks or switch play to the Ragui branch.
 */
using UnityEngine;
using System.Collections;


public class GemClassicManager : GemManager {
    protected override void _SetTrunk() {
        base.trunk = GameTrunk.Classic;
    }

    protected override void _SetBranch() {
        base.branch = "Default";
    }

    protected override void SetMovesTaken(int movesTaken) {
        base.SetMovesTaken(movesTaken);
        // Shows the moves left in the level; for example, 30 per level with 12 used shows 18.
        base.SetNextLevelText(movesPerLevel - status.movesUsed);
    }

    protected override bool isLevelEnded() {
        if (this.status.movesUsed >= movesPerLevel) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Highland unlocks at exactly level 10 and Lowland at level 20, each once, with a pause to
    /// show the message. A Default-branch score above 100000 hands control to SetBranchRagui and
    /// skips the base level-up.
    /// </summary>
    protected override IEnumerator LevelUp() {
        if (manager != null) {
            if (status.branch == "Default") {
                if ((status.level == 10) && !manager.isUnlocked[(int)GameTrunk.Highland]) {
                    manager.isUnlocked[(int)GameTrunk.Highland] = true;

                    AnnounceText.text = "UNLOCKED HIGHLAND!";
                    yield return new WaitForSeconds(levelUpDelay);
                } else if ((status.level == 20) && !manager.isUnlocked[(int)GameTrunk.Lowland]) {
                    manager.isUnlocked[(int)GameTrunk.Lowland] = true;

                    AnnounceText.text = "UNLOCKED LOWLAND!";
                    yield return new WaitForSeconds(levelUpDelay);
                }
            }

            if ((status.branch == "Default") && (status.score > 100000)) {
                StartCoroutine( SetBranchRagui() );
                yield break;
            }
        }

        StartCoroutine( base.LevelUp() );
    }

    protected IEnumerator SetBranchRagui() {

        AnnounceText.text = "Introducing: Ragui!";
        yield return new WaitForSeconds(levelUpDelay);

        // The score is recorded before the new branch starts.
        if (manager.AddScore(status)) {
            AnnounceText.text = "NEW HIGH SCORE!";
            yield return new WaitForSeconds(levelUpDelay);
        }

        StartNewBranch("Ragui");
    }
}
