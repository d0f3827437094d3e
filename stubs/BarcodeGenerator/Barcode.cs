// Stand-in for the br.com.arcnet barcode generator: draws a Code 39 barcode image with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace br.com.arcnet.barcodegenerator
{
    public class Barcode
    {
        private const int Narrow = 1;
        private const int Wide = 3;

        // Code 39: nine elements per character (bar, space, bar, ...), '1' = wide.
        private static readonly Dictionary<char, string> Code39 = new Dictionary<char, string>
        {
            { '0', "000110100" }, { '1', "100100001" }, { '2', "001100001" }, { '3', "101100000" },
            { '4', "000110001" }, { '5', "100110000" }, { '6', "001110000" }, { '7', "000100101" },
            { '8', "100100100" }, { '9', "001100100" }, { 'A', "100001001" }, { 'B', "001001001" },
            { 'C', "101001000" }, { 'D', "000011001" }, { 'E', "100011000" }, { 'F', "001011000" },
            { 'G', "000001101" }, { 'H', "100001100" }, { 'I', "001001100" }, { 'J', "000011100" },
            { 'K', "100000011" }, { 'L', "001000011" }, { 'M', "101000010" }, { 'N', "000010011" },
            { 'O', "100010010" }, { 'P', "001010010" }, { 'Q', "000000111" }, { 'R', "100000110" },
            { 'S', "001000110" }, { 'T', "000010110" }, { 'U', "110000001" }, { 'V', "011000001" },
            { 'W', "111000000" }, { 'X', "010010001" }, { 'Y', "110010000" }, { 'Z', "011010000" },
            { '-', "010000101" }, { '.', "110000100" }, { ' ', "011000100" }, { '$', "010101000" },
            { '/', "010100010" }, { '+', "010001010" }, { '%', "000101010" }, { '*', "010010100" }
        };

        public Barcode(string data, TypeBarcode type)
        {
            Data = data;
            Type = type;
        }

        public string Data { get; private set; }

        public TypeBarcode Type { get; private set; }

        public Image Encode(TypeBarcode type, string data, int width, int height)
        {
            if (type != TypeBarcode.CODE39)
            {
                throw new NotSupportedException("Tipo de código de barras não suportado: " + type);
            }
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentException("Não há dados para codificar.", "data");
            }
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Largura e altura devem ser positivas.");
            }

            List<int> elements = ToElements("*" + data.ToUpperInvariant() + "*");
            int totalUnits = 0;
            foreach (int e in elements)
            {
                totalUnits += e;
            }

            int quiet = 10 * Narrow;
            float unit = Math.Max(1, width / (totalUnits + 2 * quiet));
            if (unit * (totalUnits + 2 * quiet) > width)
            {
                unit = (float)width / (totalUnits + 2 * quiet);
            }

            Data = data;
            Type = type;

            var bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                float x = (width - unit * totalUnits) / 2f;
                for (int i = 0; i < elements.Count; i++)
                {
                    float w = elements[i] * unit;
                    if (i % 2 == 0)
                    {
                        int left = (int)Math.Round(x);
                        int right = (int)Math.Round(x + w);
                        g.FillRectangle(Brushes.Black, left, 0, Math.Max(1, right - left), height);
                    }
                    x += w;
                }
            }
            return bitmap;
        }

        private static List<int> ToElements(string text)
        {
            var elements = new List<int>();
            for (int c = 0; c < text.Length; c++)
            {
                string pattern;
                if (!Code39.TryGetValue(text[c], out pattern) || (text[c] == '*' && c != 0 && c != text.Length - 1))
                {
                    throw new ArgumentException("Caractere não suportado pelo Code 39: '" + text[c] + "'.");
                }
                if (c > 0)
                {
                    elements.Add(Narrow);
                }
                foreach (char e in pattern)
                {
                    elements.Add(e == '1' ? Wide : Narrow);
                }
            }
            return elements;
        }
    }
}
