/*
 * A data asset naming one player stat and its integer cost.
 */
using UnityEngine;

namespace ScriptableObjects
{
    public class StatSO : ScriptableObject
    {
        public PlayerController.Stats statType;
        public int cost;
    }
}
