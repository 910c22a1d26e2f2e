// Stand-in for Unity's UI module (UnityEngine.UI): the drawn graphics the pop-up is made of.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f);
        public bool raycastTarget { get; set; } = true;

        /// <summary>The canvas it is drawn on: the nearest one above it.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }
}
