/*
 * A data asset for one chest outcome: isMimik and isMoney flags, or a stat and amount.
 */
using UnityEngine;

namespace ScriptableObjects.Gambling_Chest
{
    public class GamblingChestSO : ScriptableObject
    {
        public bool isMimik;
        public bool isMoney;
        public PlayerController.Stats upgradeStat;
        public float amountToChange;
    }
}
