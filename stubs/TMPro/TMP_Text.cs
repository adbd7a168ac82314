// Plain stand-in for the TextMeshPro text components: they hold their text and settings.
using UnityEngine;

namespace TMPro
{
    public enum TextOverflowModes { Overflow = 0 }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
    }
}
