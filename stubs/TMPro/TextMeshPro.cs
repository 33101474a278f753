// Stand-in for the TextMesh Pro text components (TMPro.TMP_Text, TextMeshProUGUI, FontStyles):
// they keep their text, colour and font style; nothing is drawn.
using System;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Strikethrough = 64 }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
