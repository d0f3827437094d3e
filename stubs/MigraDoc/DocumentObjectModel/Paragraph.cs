// Stand-in for MigraDoc: a paragraph of text and images with its format.
using System.Collections.Generic;
using MigraDoc.DocumentObjectModel.Shapes;

namespace MigraDoc.DocumentObjectModel
{
    public enum ParagraphAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public class Paragraph : DocumentObject
    {
        private readonly List<DocumentObject> content = new List<DocumentObject>();

        /// <summary>
        /// The constructor is internal and takes its section here. MigraDoc's Paragraph also has a
        /// public parameterless constructor.
        /// </summary>
        internal Paragraph(Section section)
        {
            Section = section;
            Format = new ParagraphFormat();
        }

        public Section Section { get; private set; }

        public ParagraphFormat Format { get; private set; }

        public IEnumerable<DocumentObject> Content
        {
            get { return content; }
        }

        public Text AddText(string text)
        {
            var part = new Text(text);
            content.Add(part);
            return part;
        }

        public Image AddImage(string fileName)
        {
            var image = new Image(fileName);
            content.Add(image);
            return image;
        }
    }

    public class Text : DocumentObject
    {
        internal Text(string content)
        {
            Content = content ?? string.Empty;
        }

        public string Content { get; private set; }
    }

    public class ParagraphFormat
    {
        internal ParagraphFormat()
        {
            Alignment = ParagraphAlignment.Left;
            Font = new Font();
        }

        public ParagraphAlignment Alignment { get; set; }

        public Font Font { get; private set; }
    }
}
