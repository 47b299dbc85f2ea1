/*
 * A caller of FontConversion: writes one image per character of a text into a folder named after
 * the font. Usage: FontConversion.Example.exe TEXT OUTPUT_FOLDER [EXTENSION]
 * The extension defaults to ".png"; ".ico" writes icons.
 */
using System;
using System.Drawing;
using System.IO;

namespace FontConversion.Example
{
    /// <summary>
    /// Subclasses FontInfo to reach its protected Save and GetProperDirectoryName.
    /// </summary>
    public class GlyphWriter : FontInfo
    {
        /// <summary>
        /// Writes each character of <paramref name="text"/> to its own file, named by the
        /// character's code, in a folder under <paramref name="outputFolder"/> named by the font.
        /// </summary>
        public void WriteGlyphs(string text, string outputFolder, string extension)
        {
            string folder = Path.Combine(outputFolder, this.GetProperDirectoryName(this.Font.Name));
            Directory.CreateDirectory(folder);

            foreach (char character in text)
            {
                string fileName = Path.Combine(folder, ((int)character).ToString("X4") + extension);
                using (Bitmap bmp = this.Convert(character))
                {
                    this.Save(bmp, fileName);
                    Console.WriteLine("{0} {1}x{2}", fileName, bmp.Width, bmp.Height);
                }
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length > 3)
            {
                Console.Error.WriteLine("Usage: FontConversion.Example.exe TEXT OUTPUT_FOLDER [EXTENSION]");
                return 1;
            }

            GlyphWriter writer = new GlyphWriter();
            writer.ImageSize = new Size(32, 32);
            writer.ContentAlignment = ContentAlignment.MiddleCenter;
            writer.WriteGlyphs(args[0], args[1], args.Length == 3 ? args[2] : ".png");
            return 0;
        }
    }
}
