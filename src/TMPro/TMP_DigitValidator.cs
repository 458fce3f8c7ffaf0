namespace TMPro
{
    /// <summary>
    /// Example of a derived / custom input validator.
    /// </summary>
    [System.Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }
            
            return (char)0;
        }
    } 
}
