// Stand-in for Transitions Plus (TransitionsPlus), which no registry serves: instead of playing the
// screen transition, it prints "transition".
using System;
using UnityEngine;

namespace TransitionsPlus
{
    public class TransitionAnimator : MonoBehaviour
    {
        public void Play() => Console.WriteLine("transition");
    }
}
