/*
 * Abstract Unity component for one gem: it holds a sprite, grid position fields that default to
 * -1, and a numeric gem type that the subclass's GetGemType computes at Start and again in
 * SetSprite.
 */
using UnityEngine;

public abstract class BaseGem : MonoBehaviour {
    public Sprite sprite;

    public int gemType = -1;
    public int i = -1;
    public int j = -1;
    public int iFloat = -1;
    public int jFloat = -1;
    public bool floating = false;

    public abstract int GetGemType();

    // Use this for initialization
    void Start () {
	 	gemType = GetGemType();
    }

    // Update is called once per frame
    void Update () {

    }

    public bool SetSprite(Sprite s) {
        sprite = s;
		gemType = GetGemType();
        return true;
    }

    /// <summary>
    /// Writes gemType directly and does not call GetGemType.
    /// </summary>
    public bool SetType(int i) {
        gemType = i;
        return true;
    }
}
