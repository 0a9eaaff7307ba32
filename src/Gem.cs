/*
 * Builds a gem's type id from its GameObject name, split on '-' into a shape name, a category
 * number and a color number, and packs them into one integer, which is cached after the first
 * call.
 */
using UnityEngine;
using System;

public class FilledGemType {
    public FilledGemShape shape;
    public FilledGemCategory category;
    public FilledGemColor color;

    int gemType = -1;

    public int gemId() {
        if (gemType < 0) {
            gemType = (int)this.color;
            // Mixed radix: color + category·C + shape·C·K, with C and K the color and category
            // counts. For example, C=4 and K=3 with shape 2, category 1 and color 3 gives
            // 3+4+24=31.
            gemType += (int)this.category * Enum.GetNames(typeof(FilledGemColor)).Length;
            gemType += (int)this.shape * Enum.GetNames(typeof(FilledGemColor)).Length * Enum.GetNames(typeof(FilledGemCategory)).Length;
        }

        return gemType;
    }
}

public class Gem : BaseGem {
    public FilledGemType gType;
    public override int GetGemType() {
        if (gemType < 0) {
            gType = new FilledGemType();

            string[] res = this.name.Split(new char[]{'-'});
            // Only the first three characters of the third part are kept; a shorter part or a
            // non-numeric number throws.
            res[2] = res[2].Substring(0, 3);

            foreach (FilledGemShape s in Enum.GetValues(typeof(FilledGemShape))) {
                if (s.ToString() == res[0]) {gType.shape = s;  break;}
            }

            foreach (FilledGemCategory c in Enum.GetValues(typeof(FilledGemCategory))) {
                if ((int)c == int.Parse(res[1])) {gType.category = c;  break;}
            }

            foreach (FilledGemColor f in Enum.GetValues(typeof(FilledGemColor))) {
                if ((int)f == int.Parse(res[2])) {gType.color = f;  break;}
            }

            return gType.gemId();
        } else {
            return gemType;
        }
    }
}
