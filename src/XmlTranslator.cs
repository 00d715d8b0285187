using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Cyrofen.GoldenGate.Share.Email
{
    /// <summary>
    /// Turns the letter into the HTML body of the mail.
    /// </summary>
    public static class XmlTranslator
    {
        /// <summary>
        /// Each paragraph becomes a p element with its text and line breaks, and each Image of a
        /// BlockUIContainer an img element whose source is "cid:" and the Image's Tag, the content
        /// ID under which SMTPMessenger links that image.
        /// </summary>
        public static string Xaml2Html(FlowDocument document)
        {
            StringBuilder html = new StringBuilder("<html><body>");
            foreach (Block block in document.Blocks)
            {
                if (block is Paragraph)
                {
                    html.Append("<p>");
                    AppendInlines(html, (block as Paragraph).Inlines);
                    html.Append("</p>");
                }
                else if (block is BlockUIContainer && (block as BlockUIContainer).Child is Image)
                {
                    Image image = (block as BlockUIContainer).Child as Image;
                    html.Append("<img src=\"cid:").Append(image.Tag).Append("\"/>");
                }
            }

            return html.Append("</body></html>").ToString();
        }

        private static void AppendInlines(StringBuilder html, InlineCollection inlines)
        {
            foreach (Inline inline in inlines)
            {
                if (inline is Run)
                {
                    html.Append((inline as Run).Text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
                }
                else if (inline is LineBreak)
                {
                    html.Append("<br>");
                }
                else if (inline is Span)
                {
                    AppendInlines(html, (inline as Span).Inlines);
                }
            }
        }
    }
}
