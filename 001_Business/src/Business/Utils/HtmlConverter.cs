/*
 * Turns an HTML string into MigraDoc paragraphs. Convert returns a delegate that does the work
 * only when it is given a Section. Each closing block tag ends a paragraph, and each br becomes a
 * line break inside it.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using MigraDoc.DocumentObjectModel;

namespace Business.Utils
{
    public class HtmlConverter : IConverter
    {
        private static readonly Regex BlockEnd = new Regex(@"</\s*(?:p|div|h[1-6]|li|tr)\s*>", RegexOptions.IgnoreCase);
        private static readonly Regex LineBreak = new Regex(@"<\s*br\s*/?\s*>", RegexOptions.IgnoreCase);
        private static readonly Regex Tag = new Regex(@"<[^>]*>");
        private static readonly Regex Spaces = new Regex(@"[ \t\r\n]+");

        public Action<Section> Convert(string contents)
        {
            return section =>
            {
                // Script and style elements are removed with their contents first, so their code
                // never becomes text.
                foreach (string block in BlockEnd.Split(Regex.Replace(contents, @"<\s*(script|style)[^>]*>.*?</\s*\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline)))
                {
                    string[] lines = LineBreak.Split(block);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Tags are stripped before entities are decoded, so "&lt;b&gt;" stays as
                        // the text "<b>". Traced through: "<p> A <br>B</p><p></p>" yields one
                        // paragraph, "A\nB".
                        lines[i] = WebUtility.HtmlDecode(Spaces.Replace(Tag.Replace(lines[i], string.Empty), " ")).Trim();
                    }
                    string text = string.Join("\n", lines).Trim('\n');
                    if (text.Length > 0)
                    {
                        section.AddParagraph().AddText(text);
                    }
                }
            };
        }
    }
}
