// Stand-in for MigraDoc: the document, its sections and its named styles.
using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    public abstract class DocumentObject
    {
    }

    public class Document : DocumentObject
    {
        private readonly List<Section> sections = new List<Section>();

        public Document()
        {
            Styles = new Styles();
        }

        public Styles Styles { get; private set; }

        public Section AddSection()
        {
            var section = new Section(this);
            sections.Add(section);
            return section;
        }
    }

    public class Section : DocumentObject
    {
        private readonly List<DocumentObject> elements = new List<DocumentObject>();

        internal Section(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }

        public IEnumerable<DocumentObject> Elements
        {
            get { return elements; }
        }

        public Paragraph AddParagraph()
        {
            var paragraph = new Paragraph(this);
            elements.Add(paragraph);
            return paragraph;
        }
    }

    public class Styles
    {
        public const string Normal = "Normal";

        private readonly Dictionary<string, Style> styles = new Dictionary<string, Style>();

        internal Styles()
        {
            // Only Normal exists here. MigraDoc's Styles also starts with built-in styles such as
            // Heading1 to Heading9, Header and Footer, which give null in this stub.
            styles[Normal] = new Style(Normal);
        }

        public Style this[string name]
        {
            get
            {
                Style style;
                return styles.TryGetValue(name, out style) ? style : null;
            }
        }
    }

    public class Style
    {
        internal Style(string name)
        {
            Name = name;
            Font = new Font();
        }

        public string Name { get; private set; }

        public Font Font { get; private set; }
    }
}
