// Stand-in for MigraDoc: an image (by file name) placed in a paragraph.
namespace MigraDoc.DocumentObjectModel.Shapes
{
    public class Image : DocumentObject
    {
        internal Image(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
