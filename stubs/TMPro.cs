// Stand-in for TextMeshPro: text fields, a dropdown's value and the input validator base class. It
// draws nothing; the host reads the text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value;
    }

    public abstract class TMP_InputValidator
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
