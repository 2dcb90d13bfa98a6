// Stand-in for Damage Numbers Pro (DamageNumbersPro), which no registry serves: instead of drawing its
// number, it prints "NAME: NUMBER" when it first shows, and removes itself after a second.
using System;
using UnityEngine;

namespace DamageNumbersPro
{
    public class DamageNumberMesh : MonoBehaviour
    {
        public float number;

        private void Start()
        {
            Console.WriteLine($"{gameObject.name}: {number}");
            Destroy(gameObject, 1f);
        }
    }
}
