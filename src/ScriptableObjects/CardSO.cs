/*
 * A data asset pairing up to two player stats with the amount each one changes by.
 */
using UnityEngine;

namespace ScriptableObjects
{
    public class CardSO : ScriptableObject
    {
        public PlayerController.Stats statToChange1;
        public float amountToChange1;
        public PlayerController.Stats statToChange2;
        public float amountToChange2;
    }
}
