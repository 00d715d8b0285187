/*
 * Groups a RichTextBox with a FlowDocument, a ScrollViewer and a Grid into one read-only object,
 * so the four can be passed as one. The references are stored as given, with no null checks.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Cyrofen.GoldenGate.Share.Email.View
{
    public class LetterLayoutParameter
    {
        RichTextBox richTextBox;
        FlowDocument flowDocument;
        ScrollViewer scrollViewer;
        Grid grid;

        public System.Windows.Controls.RichTextBox RTB
        { get { return richTextBox; } }
        public FlowDocument FD
        { get { return flowDocument; } }
        public ScrollViewer SV
        { get { return scrollViewer; } } 
        public Grid GD
        { get { return grid; } }

        /// <summary>
        /// Each argument becomes the value of one getter, in order: RTB, FD, SV and GD.
        /// </summary>
        public LetterLayoutParameter(RichTextBox richTextBox, FlowDocument flowDocument, ScrollViewer scrollViewer, Grid grid)
        {
            this.richTextBox = richTextBox;
            this.flowDocument = flowDocument;
            this.scrollViewer = scrollViewer;
            this.grid = grid;
        }
    }
}
