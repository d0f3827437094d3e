// Stand-in for MigraDoc: font settings of a paragraph or style; unset values come from the "Normal" style.
namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// Unset values read here as fixed defaults (Arial, 10, not bold, black). MigraDoc reports an
    /// unset font value as empty, and its Size is a Unit, not a double.
    /// </summary>
    public class Font
    {
        private string name;
        private double? size;
        private bool? bold;
        private Color? color;

        public string Name
        {
            get { return name ?? "Arial"; }
            set { name = value; }
        }

        public double Size
        {
            get { return size ?? 10; }
            set { size = value; }
        }

        public bool Bold
        {
            get { return bold ?? false; }
            set { bold = value; }
        }

        public Color Color
        {
            get { return color ?? Colors.Black; }
            set { color = value; }
        }

        internal Font Over(Font baseFont)
        {
            var result = new Font();
            result.name = name ?? baseFont.name;
            result.size = size ?? baseFont.size;
            result.bold = bold ?? baseFont.bold;
            result.color = color ?? baseFont.color;
            return result;
        }
    }

    public struct Color
    {
        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; private set; }

        public byte R { get; private set; }

        public byte G { get; private set; }

        public byte B { get; private set; }
    }

    public static class Colors
    {
        public static readonly Color Black = new Color(255, 0, 0, 0);
    }
}
