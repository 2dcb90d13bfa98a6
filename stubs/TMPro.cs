// Stand-in for TextMesh Pro (TMPro), which no registry serves: a text and its colour, drawn by nothing.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text;
        public Color color = Color.white;
    }
}
