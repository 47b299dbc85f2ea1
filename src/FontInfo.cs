/*
 * Renders text in a chosen font onto a bitmap and can write such bitmaps to disk as images or
 * single-image icon files. All settings live in instance fields that Convert and MeasureText read
 * at call time, so a change takes effect on the next call. Convert measures the text with
 * MeasureText, picks the canvas size and the draw offset from ImageSize and ContentAlignment,
 * fills the background and then draws the text. Save picks a format from the file extension and
 * hands icons to SaveIcon, which writes an icon header around PNG data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.ComponentModel;

namespace FontConversion
{
    public class FontInfo
    {
        /// <summary>
        /// Shared by every instance as the starting font, and the baseline that ShouldSerializeFont
        /// compares against.
        /// </summary>
        private static readonly Font DEFAULT_FONT = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Regular);

        /// <summary>
        /// The colours are set through the properties rather than the fields because only the
        /// setters create the brushes that Convert draws with.
        /// </summary>
        public FontInfo()
        {
            this.Font = DEFAULT_FONT;

            this.BackColor = SystemColors.Window;
            this.ForeColor = SystemColors.WindowText;
        }

        private Font font;
        /// <summary>
        /// Left at the enum's zero value, SystemDefault, which matches the DefaultValue attribute
        /// on TextRenderingHint.
        /// </summary>
        private TextRenderingHint textRenderingHint;

        /// <summary>
        /// Follows the ComponentModel ShouldSerialize naming pattern, so the designer persists Font
        /// only when it differs from DEFAULT_FONT in family name, height, size or style.
        /// </summary>
        private bool ShouldSerializeFont()
        {
            return (font.FontFamily.Name != DEFAULT_FONT.FontFamily.Name) ||
                   (font.Height != DEFAULT_FONT.Height) ||
                   (font.Size != DEFAULT_FONT.Size) ||
                   (font.Style != DEFAULT_FONT.Style);
        }

        /// <summary>
        /// The initializer sets only the colour; backBrush stays unset until the BackColor setter
        /// runs.
        /// </summary>
        private Color backColor = SystemColors.Window;

        /// <summary>
        /// Replaced on every BackColor assignment so that it always matches backColor.
        /// </summary>
        private SolidBrush backBrush;

        /// <summary>
        /// Any non-zero dimension counts as set: (0, 16) is persisted even though Convert uses a
        /// fixed canvas only when both sides are positive.
        /// </summary>
        private bool ShouldSerializeImageSize()
        {
            return (imageSize.Height != 0) || (imageSize.Width != 0);
        }

        private Color foreColor = SystemColors.WindowText;
        private SolidBrush foreBrush;

        /// <summary>
        /// A zero in either dimension makes Convert size the bitmap to the measured text instead.
        /// </summary>
        private Size imageSize = new Size(0, 0);

        private ContentAlignment contentAlignment = ContentAlignment.TopLeft;


        /// <summary>
        /// Gets or sets the font to convert into images.
        /// </summary>
        [Description("Gets or sets the font to convert into images.")]
        [Category("Appearance")]
        [Browsable(true)]
        public Font Font
        {
            get { return font; }
            set
            {
                font = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color for the images.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(typeof(Color), "Window")]
        [Description("Gets or sets the background color for the images.")]
        [Category("Appearance")]
        public Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                backColor = value;
                backBrush?.Dispose();
                backBrush = new SolidBrush(value);
            }
        }

        /// <summary>
        /// Gets or sets the font color.
        /// </summary>
        [DefaultValue(typeof(Color), "WindowText")]
        [Description("Gets or sets the font color.")]
        [Browsable(true)]
        [Category("Appearance")]
        public Color ForeColor
        {
            get { return foreColor; }
            set
            {
                foreColor = value;
                foreBrush?.Dispose();
                foreBrush = new SolidBrush(value);
            }
        }

        /// <summary>
        /// Gets or sets the size of the output image. If width or height are 0, 
        /// this setting is ignored.
        /// </summary>
        [Browsable(true)]
        [Description("Gets or sets the size of the output image. If width or height are 0, this setting is ignored.")]
        [Category("Appearance")]
        public Size ImageSize
        {
            get { return imageSize; }
            set
            {
                imageSize = value;
            }
        }

        /// <summary>
        /// Gets or sets how the character is aligned in the surrounding image.
        /// </summary>
        [DefaultValue(typeof(ContentAlignment), "TopLeft")]
        [Description("Gets or sets how the character is aligned in the surrounding image.")]
        [Browsable(true)]
        [Category("Appearance")]
        public ContentAlignment ContentAlignment
        {
            get { return contentAlignment; }
            set
            {
                // ContentAlignment values are single bits, so a combination such as TopLeft |
                // TopCenter (3) is not defined and is rejected; every accepted value is one of the
                // nine cases Convert handles.
                if (!Enum.IsDefined(typeof(ContentAlignment), value))
                {
                    throw new InvalidEnumArgumentException();
                }

                contentAlignment = value;
            }
        }

        /// <summary>
        /// Gets or sets how the font should be smoothened.
        /// </summary>
        [Description("Gets or sets how the font should be smoothened.")]
        [Category("Appearance")]
        [Browsable(true)]
        [DefaultValue(typeof(TextRenderingHint), "SystemDefault")]
        public TextRenderingHint TextRenderingHint
        {
            get { return textRenderingHint; }

            set
            {
                // Rejects integers cast to TextRenderingHint that name no member.
                if (!Enum.IsDefined(typeof(TextRenderingHint), value))
                {
                    throw new InvalidEnumArgumentException();
                }

                textRenderingHint = value;
            }
        }

        /// <summary>
        /// Replaces characters that Windows does not allow in path names with underscores, so
        /// "A/B:C" becomes "A_B_C"; an empty name becomes "_UNKNOWN_".
        /// </summary>
        protected string GetProperDirectoryName(string fontName)
        {
            string dirName = fontName;

            dirName = dirName.Replace(':', '_');  // Remove colons.
            dirName = dirName.Replace('\\', '_'); // Remove backslashes like \.
            dirName = dirName.Replace('/', '_');  // Remove forward slashes like /.
            dirName = dirName.Replace('*', '_');  // Remove asterisks.
            dirName = dirName.Replace('<', '_');  // Remove generic opening tags.
            dirName = dirName.Replace('>', '_');  // Remove generic closing tags.
            dirName = dirName.Replace('|', '_');  // Remove pipes.
            dirName = dirName.Replace('?', '_');  // Remove question marks.

            if (String.IsNullOrEmpty(dirName))
            {
                dirName = "_UNKNOWN_";
            }

            return dirName;
        }

        /// <summary>
        /// Converts the character to a bitmap image with the settings alloted to 
        /// this <see cref="FontInfo"/>.
        /// </summary>
        /// <param name="character">The character that represents the glyph.</param>
        /// <returns>A bitmap with the character on it aligned specified by the 
        /// properties of this object.</returns>
        public Bitmap Convert(char character)
        {
            // A single character is drawn exactly like a one-character string.
            return Convert(character.ToString());
        }

        /// <summary>
        /// Converts the text to a bitmap image with the settings alloted to this 
        /// <see cref="FontInfo"/>.
        /// </summary>
        /// <param name="text">The text that represents the glyph.</param>
        /// <returns>A bitmap with the character on it aligned specified by the 
        /// properties of this object.</returns>
        public Bitmap Convert(string text)
        {
            Bitmap bmp;

            // Measured with the same font and rendering hint used for drawing, so the offsets
            // below match what is actually drawn.
            Size size = MeasureText(text);

            int vertOffset = 0, horOffset = 0;

            // Both dimensions must be positive for a fixed canvas; otherwise the bitmap is exactly
            // the measured size and the offsets stay 0.
            if ((imageSize.Width > 0) && (imageSize.Height > 0))
            {
                bmp = new Bitmap(imageSize.Width, imageSize.Height);
                // Vertical offset from the row of the alignment. Example: a 32x32 image and 20x18
                // text give 7 for Middle (16 - 9) and 14 for Bottom (32 - 18).
                switch (contentAlignment)
                {
                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        vertOffset = imageSize.Height - size.Height;
                        break;

                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        vertOffset = CalcCenter(imageSize.Height, size.Height);
                        break;

                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        vertOffset = 0;
                        break;
                }
                // Horizontal offset from the column of the alignment; with the same sizes Center
                // gives 6 (16 - 10) and Right gives 12. Text larger than the image gives a
                // negative offset, so part of it falls outside the bitmap.
                switch (contentAlignment)
                {
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        horOffset = CalcCenter(imageSize.Width, size.Width);
                        break;

                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        horOffset = 0;
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        horOffset = imageSize.Width - size.Width;
                        break;
                }
            }
            else
            {
                bmp = new Bitmap(size.Width, size.Height);
            }
            using (Graphics grp = Graphics.FromImage(bmp))
            {
                // Fill the background.
                grp.FillRectangle(backBrush,
                                  new Rectangle(new Point(0, 0),
                                                bmp.Size));

                // Set before DrawString so that the smoothing applies to this drawing and matches
                // the hint used during measuring.
                grp.TextRenderingHint = textRenderingHint;

                // Draw the character
                grp.DrawString(text, font, foreBrush, horOffset, vertOffset);
            }

            // The caller receives a new bitmap on every call and is responsible for disposing it.
            return bmp;
        }

        /// <summary>
        /// Saves the bitmap into a file.
        /// </summary>
        /// <param name="bmp">The bitmap to be saved.</param>
        /// <param name="fileName">The file to where the bitmap will be saved. 
        /// The file extention will determine which format 
        /// (.bmp, .gif, .ico, .jpg, .jpeg, .png, .tif or .tiff) the image will be 
        /// saved in.
        /// </param>
        protected void Save(Bitmap bmp, string fileName)
        {
            ImageFormat saveFormat;
            // The extension is compared in lower case, so ".PNG" and ".Jpg" are recognised.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".bmp":
                    saveFormat = ImageFormat.Bmp;
                    break;

                case ".gif":
                    saveFormat = ImageFormat.Gif;
                    break;

                case ".ico":
                    saveFormat = ImageFormat.Icon;
                    break;

                case ".jpg":
                case ".jpeg":
                    saveFormat = ImageFormat.Jpeg;
                    break;

                case ".png":
                    saveFormat = ImageFormat.Png;
                    break;

                case ".tif":
                case ".tiff":
                    saveFormat = ImageFormat.Tiff;
                    break;

                // An unknown or missing extension saves as PNG and appends ".png", so "glyph.txt"
                // is written as "glyph.txt.png".
                default:
                    saveFormat = ImageFormat.Png;
                    fileName += ".png";
                    break;
            }

            // Icons go to SaveIcon, which writes the icon container itself; every other format
            // goes through Bitmap.Save.
            if (saveFormat == ImageFormat.Icon)
            {
                SaveIcon(bmp, fileName);
            }
            else
            {
                bmp.Save(fileName, saveFormat);
            }
        }

        /// <summary>
        /// Writes a 6-byte icon directory declaring one image, then a 16-byte directory entry, so
        /// the image data starts at byte 22, the value stored in dwImageOffset. The data size is
        /// not known until the PNG has been written, so it is written as zeros first and patched
        /// afterwards.
        /// </summary>
        private void SaveIcon(Bitmap bmp, string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Create);

            // ICONDIR structure
            fs.WriteByte(0);                 // idReserved
            fs.WriteByte(0);                 // idReserved
            fs.WriteByte(1);                 // idType
            fs.WriteByte(0);                 // idType
            fs.WriteByte(1);                 // idCount
            fs.WriteByte(0);                 // idCount
            // ICONDIRENTRY structure
            fs.WriteByte((byte)bmp.Width);   // bWidth
            fs.WriteByte((byte)bmp.Height);  // bHeight
            fs.WriteByte(0);                 // bColorCount
            fs.WriteByte(0);                 // bReserved
            fs.WriteByte(0);                 // wPlanes
            fs.WriteByte(0);                 // wPlanes
            fs.WriteByte(32);                // wBitCount
            fs.WriteByte(0);                 // wBitCount
            fs.WriteByte(0);                 // dwBytesInRes
            fs.WriteByte(0);                 // dwBytesInRes
            fs.WriteByte(0);                 // dwBytesInRes
            fs.WriteByte(0);                 // dwBytesInRes
            fs.WriteByte(22);                // dwImageOffset
            fs.WriteByte(0);                 // dwImageOffset
            fs.WriteByte(0);                 // dwImageOffset
            fs.WriteByte(0);                 // dwImageOffset

            // The PNG bytes follow directly after the 22 header bytes.
            bmp.Save(fs, ImageFormat.Png); // The image itself as a PNG

            // Update the .ico with correct values
            long len = fs.Length - 22;         // Size of the PNG image data
            // Offset 14 is 6 bytes of directory plus bWidth, bHeight, bColorCount, bReserved,
            // wPlanes (2) and wBitCount (2).
            fs.Seek(14, SeekOrigin.Begin);     // dwBytesInRes
            // Written least significant byte first, following the little-endian byte order of the
            // icon header.
            fs.WriteByte((byte)len);           // dwBytesInRes
            fs.WriteByte((byte)(len >> 8));    // dwBytesInRes
            fs.WriteByte((byte)(len >> 16));   // dwBytesInRes
            fs.WriteByte((byte)(len >> 24));   // dwBytesInRes

            fs.Close();
        }

        #region Helper Methods
        /// <summary>
        /// Calculates where the middle spot is for an image of width/height 
        /// <paramref name="image"/> for an object with width/height 
        /// <paramref name="character"/> so that it is aligned in the middle.
        /// </summary>
        /// <param name="image">The width/height of the image</param>
        /// <param name="character">The width/height of the to be aligned object</param>
        /// <returns>Where the origin of the object must be on the image so that 
        /// it is aligned centrally.
        /// </returns>
        private int CalcCenter(decimal image, decimal character)
        {
            // Halves are taken in decimal and the cast truncates toward zero: image 31 and object
            // 20 give 15.5 - 10 = 5.5, so 5; image 10 and object 15 give -2.5, so -2.
            decimal center = image / 2 - character / 2;

            return (int)center;
        }

        /// <summary>
        /// Measures the length in pixels that a string would take when rendered 
        /// with the settings currently stored in this object.
        /// </summary>
        /// <param name="character">The string to be measured.</param>
        /// <returns>A size object with width and height in pixels.</returns>
        public Size MeasureText(string character)
        {
            Size measurements;

            // The 1x1 bitmap only provides a Graphics to measure with; its pixels are never used.
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics grp = Graphics.FromImage(bmp))
            {
                grp.TextRenderingHint = textRenderingHint;

                // ToSize drops the fractional part, so a width of 20.7 pixels becomes 20.
                measurements = grp.MeasureString(character, font).ToSize();
            }

            return measurements;
        }

        /// <summary>
        /// Shows the font family name, for example when an instance is listed in a control.
        /// </summary>
        public override string ToString()
        {
            return font.FontFamily.Name;
        }
        #endregion
    }
}
