namespace Cyrofen.GoldenGate.Share.Email
{
    using System.Windows.Controls;
    
    /// <summary>
    /// Customize RichTextBox
    /// </summary>
    public class CustomizedRichTextBox : RichTextBox
    {
    }
}
