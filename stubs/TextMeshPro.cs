// Stand-in for TextMeshPro (TMPro): the HUD's text and the terminal's input field.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center
    }

    public class TMP_FontAsset : Object
    {
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = "";

        // Keyboard focus belongs to the screen, which the host does not draw.
        public void ActivateInputField()
        {
        }

        public void Select()
        {
        }
    }
}
