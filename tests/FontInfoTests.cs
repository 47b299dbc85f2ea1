/*
 * Tests FontInfo through its public members and, via the SavingFontInfo subclass, through its
 * protected Save and GetProperDirectoryName. xUnit creates a new FontInfoTests for each test, so
 * every test gets its own temporary folder from the constructor, and Dispose removes it. Drawing
 * tests use red ink on a blue background, so InkOrigin can find the text by scanning for pixels
 * that are not blue. Alignment tests compare against an origin measured earlier on the same object
 * rather than against fixed pixels, so the installed font doesn't change the expected values. Save
 * tests read each written file back to check its format.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using Xunit;

namespace FontConversion.Tests
{
    /// <summary>
    /// Reaches the protected members the way a caller does: through a subclass.
    /// </summary>
    internal class SavingFontInfo : FontInfo
    {
        /// <summary>
        /// Exposes the protected Save; the Save tests then open the file it wrote.
        /// </summary>
        public void SaveAs(Bitmap bmp, string fileName)
        {
            this.Save(bmp, fileName);
        }

        public string DirectoryNameFor(string fontName)
        {
            return this.GetProperDirectoryName(fontName);
        }
    }

    public class FontInfoTests : IDisposable
    {
        private const string Text = "Hello";

        /// <summary>
        /// A GUID in the name keeps each test instance's folder distinct.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "FontInfoTests-" + Guid.NewGuid().ToString("N"));

        public FontInfoTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Deletes recursively, because the Save tests leave image files inside.
            Directory.Delete(dir, true);
        }

        private static FontInfo Colored()
        {
            // Only exact blue counts as background, so any pixel blended toward red also counts as
            // ink.
            return new FontInfo { ForeColor = Color.Red, BackColor = Color.Blue };
        }

        /// <summary>
        /// The top left corner of the box around every pixel that is not the back colour.
        /// </summary>
        private static Point InkOrigin(Bitmap bmp)
        {
            // Starting at int.MaxValue lets the first ink pixel set both minima. X and Y are
            // tracked separately, so the result can pair the leftmost ink column with the topmost
            // ink row.
            int minX = int.MaxValue, minY = int.MaxValue;
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    if (bmp.GetPixel(x, y).ToArgb() != Color.Blue.ToArgb())
                    {
                        minX = Math.Min(minX, x);
                        minY = Math.Min(minY, y);
                    }
                }
            }
            // If minX is still at its start value, no ink was found, and the test fails here
            // instead of returning a meaningless point.
            Assert.NotEqual(int.MaxValue, minX);
            return new Point(minX, minY);
        }

        private static Point InkOrigin(FontInfo info)
        {
            // Draws Text with the object's current settings and disposes the bitmap once the
            // origin is read.
            using (Bitmap bmp = info.Convert(Text))
            {
                return InkOrigin(bmp);
            }
        }

        [Fact]
        public void Convert_DrawsTextInForeColorOnBackColorAtMeasuredSize()
        {
            FontInfo info = Colored();

            using (Bitmap bmp = info.Convert(Text))
            using (Bitmap single = info.Convert('H'))
            {
                // With no ImageSize set, the bitmap matches the measured text exactly.
                Assert.Equal(info.MeasureText(Text), bmp.Size);
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
                // Index i maps to column i % Width and row i / Width. For example, with width 40,
                // i = 85 gives (5, 2).
                Assert.Contains(Enumerable.Range(0, bmp.Width * bmp.Height),
                                i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).ToArgb() == Color.Red.ToArgb());
                Assert.Equal(info.MeasureText("H"), single.Size);
                // "Hello" and 'H' start with the same letter, so their ink must begin at the same
                // point.
                Assert.Equal(InkOrigin(bmp), InkOrigin(single));
            }
        }

        [Theory]
        [InlineData(ContentAlignment.TopLeft, 0, 0)]
        [InlineData(ContentAlignment.TopCenter, 10, 0)]
        [InlineData(ContentAlignment.TopRight, 20, 0)]
        [InlineData(ContentAlignment.MiddleLeft, 0, 6)]
        [InlineData(ContentAlignment.MiddleCenter, 10, 6)]
        [InlineData(ContentAlignment.MiddleRight, 20, 6)]
        [InlineData(ContentAlignment.BottomLeft, 0, 12)]
        [InlineData(ContentAlignment.BottomCenter, 10, 12)]
        [InlineData(ContentAlignment.BottomRight, 20, 12)]
        public void Convert_FixedCanvasPlacesTextByAlignment(ContentAlignment alignment, int dx, int dy)
        {
            FontInfo info = Colored();
            Size text = info.MeasureText(Text);
            // The canvas is 20 wider and 12 taller than the text. Centre alignment splits that
            // spare space in half (10, 6), and right or bottom alignment uses all of it (20, 12).
            info.ImageSize = new Size(text.Width + 20, text.Height + 12);
            // Taken before ContentAlignment is set. Each row's dx and dy are offsets from this
            // point, and the TopLeft row expects no offset.
            Point topLeft = InkOrigin(info);

            info.ContentAlignment = alignment;
            using (Bitmap bmp = info.Convert(Text))
            {
                Assert.Equal(info.ImageSize, bmp.Size);
                Assert.Equal(new Point(topLeft.X + dx, topLeft.Y + dy), InkOrigin(bmp));
            }
        }

        [Fact]
        public void Convert_CenterOffsetsTruncateTowardZero()
        {
            FontInfo info = Colored();
            Size text = info.MeasureText(Text);
            // Taken at the measured size, before ImageSize changes.
            Point topLeft = InkOrigin(info);

            // 21 spare pixels give 10.5, and 3 missing give -1.5: truncated to 10 and -1.
            info.ImageSize = new Size(text.Width + 21, text.Height - 3);
            info.ContentAlignment = ContentAlignment.MiddleCenter;
            // Flooring would give -2 on Y; this pins truncation toward zero.
            Assert.Equal(new Point(topLeft.X + 10, topLeft.Y - 1), InkOrigin(info));
        }

        [Fact]
        public void Convert_ZeroSideFallsBackToMeasuredSize()
        {
            FontInfo info = Colored();
            // A width of 60 alone isn't enough: with one side zero, the test expects the measured
            // size and the same ink position as an unaligned image, even with BottomRight set.
            info.ImageSize = new Size(60, 0);
            info.ContentAlignment = ContentAlignment.BottomRight;

            using (Bitmap bmp = info.Convert(Text))
            {
                Assert.Equal(info.MeasureText(Text), bmp.Size);
                Assert.Equal(InkOrigin(Colored()), InkOrigin(bmp));
            }
        }

        [Fact]
        public void MeasureText_FollowsFontAndText()
        {
            FontInfo info = new FontInfo();
            Size small = info.MeasureText(Text);

            // Only relative sizes are checked, because absolute pixel sizes depend on the
            // installed font.
            Assert.True(info.MeasureText(Text + Text).Width > small.Width);
            info.Font = new Font(info.Font.FontFamily, info.Font.Size * 2);
            Size large = info.MeasureText(Text);
            Assert.True(large.Width > small.Width && large.Height > small.Height);
        }

        [Theory]
        [InlineData("a.bmp", "a.bmp", "Bmp")]
        [InlineData("a.GIF", "a.GIF", "Gif")]
        [InlineData("a.jpg", "a.jpg", "Jpeg")]
        [InlineData("a.Jpeg", "a.Jpeg", "Jpeg")]
        [InlineData("a.PNG", "a.PNG", "Png")]
        [InlineData("a.tif", "a.tif", "Tiff")]
        [InlineData("a.TIFF", "a.TIFF", "Tiff")]
        [InlineData("a.txt", "a.txt.png", "Png")]
        [InlineData("a", "a.png", "Png")]
        public void Save_PicksFormatByExtension(string name, string written, string format)
        {
            SavingFontInfo info = new SavingFontInfo();
            using (Bitmap bmp = info.Convert(Text))
            {
                // Extensions are matched regardless of case. An unknown or missing extension gets
                // ".png" appended, so "a.txt" is written as "a.txt.png".
                info.SaveAs(bmp, Path.Combine(dir, name));
            }

            // Reads the static ImageFormat property named by the test data; for example, "Jpeg"
            // gives ImageFormat.Jpeg. Formats are compared by Guid.
            ImageFormat expected = (ImageFormat)typeof(ImageFormat).GetProperty(format).GetValue(null);
            using (Image image = Image.FromFile(Path.Combine(dir, written)))
            {
                Assert.Equal(expected.Guid, image.RawFormat.Guid);
            }
        }

        [Fact]
        public void Save_IcoWritesIconHeaderAroundPng()
        {
            SavingFontInfo info = new SavingFontInfo { ImageSize = new Size(32, 24) };
            string path = Path.Combine(dir, "glyph.ICO");
            using (Bitmap bmp = info.Convert('A'))
            {
                info.SaveAs(bmp, path);
            }

            byte[] bytes = File.ReadAllBytes(path);
            // ICO header: reserved 0, type 1 (icon), one image. Then the directory entry: width
            // 32, height 24, no palette, reserved 0, planes 0, 32 bits per pixel.
            Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0, 32, 24, 0, 0, 0, 0, 32, 0 }, bytes.Take(14));
            // Bytes 14 to 17 hold the image data length, and bytes 18 to 21 hold its offset. A
            // 6-byte header plus a 16-byte entry puts the data at 22.
            Assert.Equal(bytes.Length - 22, BitConverter.ToInt32(bytes, 14));
            Assert.Equal(22, BitConverter.ToInt32(bytes, 18));
            // Decodes the embedded data on its own to show it is a PNG of the canvas size.
            using (Image png = Image.FromStream(new MemoryStream(bytes, 22, bytes.Length - 22)))
            {
                Assert.Equal(ImageFormat.Png.Guid, png.RawFormat.Guid);
                Assert.Equal(new Size(32, 24), png.Size);
            }
        }

        [Fact]
        public void GetProperDirectoryName_ReplacesForbiddenCharacters()
        {
            SavingFontInfo info = new SavingFontInfo();

            // Each of : \ / * < > | ? becomes an underscore.
            Assert.Equal("A_B_C_D_E_F_G_H_I", info.DirectoryNameFor("A:B\\C/D*E<F>G|H?I"));
            Assert.Equal("_UNKNOWN_", info.DirectoryNameFor(""));
        }

        [Fact]
        public void EnumProperties_RefuseUndefinedValuesAndKeepTheOld()
        {
            FontInfo info = new FontInfo
            {
                ContentAlignment = ContentAlignment.MiddleRight,
                TextRenderingHint = TextRenderingHint.AntiAlias
            };

            // 3 is the OR of TopLeft and TopCenter but is not a defined member, so a flag-style
            // combination is refused as well.
            Assert.Throws<InvalidEnumArgumentException>(() => info.ContentAlignment = (ContentAlignment)3);
            Assert.Throws<InvalidEnumArgumentException>(() => info.TextRenderingHint = (TextRenderingHint)99);
            // The refused assignments left the earlier values in place.
            Assert.Equal(ContentAlignment.MiddleRight, info.ContentAlignment);
            Assert.Equal(TextRenderingHint.AntiAlias, info.TextRenderingHint);
        }

        [Fact]
        public void Designer_PersistsOnlyChangedValues()
        {
            FontInfo info = new FontInfo();
            // The descriptors are fetched once; ShouldSerializeValue checks the instance's current
            // state on every call.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(info);

            foreach (PropertyDescriptor prop in props)
            {
                Assert.Equal("Appearance", prop.Category);
                Assert.False(string.IsNullOrEmpty(prop.Description));
                // On a fresh instance every property is at its default, so nothing should be
                // persisted. The property name is passed as the failure message.
                Assert.False(prop.ShouldSerializeValue(info), prop.Name);
            }
            Assert.Equal(info.Font.FontFamily.Name, info.ToString());

            info.BackColor = Color.Red;
            // A size with one zero side still counts as a change and is persisted.
            info.ImageSize = new Size(0, 16);
            info.TextRenderingHint = TextRenderingHint.AntiAlias;
            Assert.True(props["BackColor"].ShouldSerializeValue(info));
            Assert.True(props["ImageSize"].ShouldSerializeValue(info));
            Assert.True(props["TextRenderingHint"].ShouldSerializeValue(info));

            // Changing only the style, and later only the size, each marks Font as changed, so the
            // default check looks at more than the family.
            info.Font = new Font(info.Font, FontStyle.Bold);
            Assert.True(props["Font"].ShouldSerializeValue(info));
            info.Font = new Font(info.Font.FontFamily, 20);
            Assert.True(props["Font"].ShouldSerializeValue(info));
        }
    }
}
