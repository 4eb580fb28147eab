// Stand-in for the game's HighlightRect (RoR2.UI): the outline a highlighted pickup shows, holding its colour.
using UnityEngine;

namespace RoR2.UI
{
    public class HighlightRect : MonoBehaviour
    {
        public Color highlightColor = Color.white;
    }
}
