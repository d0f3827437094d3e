// Stand-in for MigraDoc: renders paragraphs of a document onto a PDFsharp XGraphics (images scaled to the width, then the text).
using System;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;

namespace MigraDoc.Rendering
{
    public class DocumentRenderer
    {
        private readonly Document document;
        private bool prepared;

        public DocumentRenderer(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            this.document = document;
        }

        public void PrepareDocument()
        {
            // Only records the call. MigraDoc's PrepareDocument formats the whole document, while
            // here each paragraph is laid out when RenderObject draws it.
            prepared = true;
        }

        public void RenderObject(XGraphics graphics, XUnit xPosition, XUnit yPosition, XUnit width, DocumentObject documentObject)
        {
            if (!prepared)
            {
                throw new InvalidOperationException("PrepareDocument must be called before RenderObject.");
            }
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }
            var paragraph = documentObject as Paragraph;
            if (paragraph == null)
            {
                throw new ArgumentException("Only paragraphs can be rendered.", "documentObject");
            }
            if (paragraph.Section == null || paragraph.Section.Document != document)
            {
                throw new ArgumentException("The paragraph does not belong to this document.", "documentObject");
            }
            RenderParagraph(graphics, xPosition.Point, yPosition.Point, width.Point, paragraph);
        }

        private void RenderParagraph(XGraphics graphics, double x, double y, double width, Paragraph paragraph)
        {
            Font font = paragraph.Format.Font.Over(document.Styles[Styles.Normal].Font);
            var text = new System.Text.StringBuilder();

            foreach (DocumentObject part in paragraph.Content)
            {
                var image = part as Image;
                if (image != null)
                {
                    using (XImage picture = XImage.FromFile(image.Name))
                    {
                        // Each image fills the given width at its pixel aspect ratio: 400 by 200
                        // pixels at width 300 gives height 150. MigraDoc sizes an image from the
                        // image's own settings.
                        double imageHeight = width * picture.PixelHeight / picture.PixelWidth;
                        graphics.DrawImage(picture, x, y, width, imageHeight);
                        y += imageHeight;
                    }
                    continue;
                }
                var textPart = part as Text;
                if (textPart != null)
                {
                    text.Append(textPart.Content);
                }
            }

            if (text.Length == 0)
            {
                return;
            }

            var xFont = new XFont(font.Name, font.Size, font.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            Color color = font.Color;
            var brush = new XSolidBrush(XColor.FromArgb(color.A, color.R, color.G, color.B));
            var formatter = new XTextFormatter(graphics);
            formatter.Alignment = ToAlignment(paragraph.Format.Alignment);
            double height = Math.Max(graphics.PageSize.Height - y, xFont.GetHeight());
            formatter.DrawString(text.ToString(), xFont, brush, new XRect(x, y, width, height));
        }

        private static XParagraphAlignment ToAlignment(ParagraphAlignment alignment)
        {
            switch (alignment)
            {
                case ParagraphAlignment.Center:
                    return XParagraphAlignment.Center;
                case ParagraphAlignment.Right:
                    return XParagraphAlignment.Right;
                case ParagraphAlignment.Justify:
                    return XParagraphAlignment.Justify;
                default:
                    return XParagraphAlignment.Left;
            }
        }
    }
}
