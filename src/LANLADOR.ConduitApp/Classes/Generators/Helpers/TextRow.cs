/*
 * Text cell with three layouts chosen by flags: a normal cell with centred text, a double-width
 * cell that spans its right-hand neighbour, and a double-height cell with an inset image that
 * spans the band below. A neighbour flagged DontDraw paints nothing, so the spanning cell drawn
 * earlier stays visible. Each layout fills the background, outlines it with the border paint, and
 * may draw an image scaled from encoded bytes. It then returns y plus one band height, or 0 when
 * Text is empty.
 */
using SkiaSharp;

namespace LANLADOR.ConduitApp.Classes.Generators.Helpers
{
    public class TextRow : DrawRow
    {
        #region Properties

        #region Public Properties

        /// <summary>
        /// Leaves the area untouched so a wider or taller neighbour's cell shows through, yet still
        /// returns y + height.
        /// </summary>
        public bool DontDraw { get; set; }

        public byte[] ResultImage { get; set; }

        public bool SkipOneWidth { get; set; }

        public bool SplitOne { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// The getter measures Text with the foreground paint and ignores any value set; the setter
        /// only stores to the base property.
        /// </summary>
        public override float Width
        {
            get
            {
                var rect = new SKRect();
                ForegroundPaint.MeasureText(Text, ref rect);
                return rect.Width;
            }

            set { base.Width = value; }
        }

        public byte[] ZoneImage { get; set; }

        #endregion

        #endregion

        #region Public Methods

        public override int Draw (SKCanvas canvas, int x, int y, int width, int height)
        {
            // Flags are checked in order: DontDraw wins over both others, and SplitOne wins over
            // SkipOneWidth.
            if (DontDraw)
            {
                return y + height;
            }

            if (SplitOne)
            {
                return DrawSplitOne(canvas, x, y, width, height);
            }
            else if (SkipOneWidth)
            {
                return DrawSkipOneWidth(canvas, x, y, width, height);
            }
            else
            {
                return DrawDontSplitOne(canvas, x, y, width, height);
            }
        }

        #endregion

        #region Private Methods

        private void DrawBoarder (SKCanvas canvas, SKRect rect, SKPaint paint)
        {
            //Sides
            canvas.DrawLine(rect.Left, rect.Top, rect.Left, rect.Bottom, paint);
            canvas.DrawLine(rect.Right, rect.Top, rect.Right, rect.Bottom, paint);
            //Top and bottom
            canvas.DrawLine(rect.Left, rect.Top, rect.Right, rect.Top, paint);
            canvas.DrawLine(rect.Left, rect.Bottom, rect.Right, rect.Bottom, paint);
        }

        private int DrawDontSplitOne (SKCanvas canvas, int x, int y, int width, int height)
        {
            var rect = new SKRect(x, y, width + x, y + height);
            canvas.DrawRect(rect, BackgroundPaint);
            DrawBoarder(canvas, rect, BoarderPaint);

            // Empty text returns 0 after the background and border are painted, so the result icon
            // is skipped too.
            if (string.IsNullOrEmpty(Text))
            {
                return 0;
            }

            SKRect textBounds;

            if (ResultImage != null)
            {
                // Square icon as tall as the cell, set against its right edge: x 0, width 64 and
                // height 30 give 34 to 64.
                var iconRect = new SKRect(x + width - height, y, width + x, y + height);
                DrawImage(canvas, ResultImage, iconRect);
            }

            textBounds = new SKRect();
            ForegroundPaint.MeasureText(Text, ref textBounds);
            var yPos = (height / 2f) + y + (textBounds.Height / 2);
            // Centres the text horizontally and puts the baseline half the text height below the
            // cell's middle.
            var xPos = ((width - textBounds.Width) / 2) + x;

            canvas.DrawText(Text, xPos, yPos, ForegroundPaint);

            return y + height;
        }

        /// <summary>
        /// Decodes the bytes, rescales them to the rectangle's size truncated to whole pixels, and
        /// draws the result at its top-left corner, disposing each intermediate.
        /// </summary>
        private void DrawImage (SKCanvas canvas, byte[] imageBytes, SKRect rect)
        {
            using (SKBitmap bitmap = SKBitmap.Decode(imageBytes))
            {
                using (SKBitmap scaledBitmap = new SKBitmap((int)rect.Width, (int)rect.Height, bitmap.ColorType, bitmap.AlphaType))
                {
                    // resize to desired rect
                    bitmap.ScalePixels(scaledBitmap, SKFilterQuality.High);

                    // draw new bitmap
                    using (SKImage scaledImage = SKImage.FromBitmap(scaledBitmap))
                    {
                        canvas.DrawImage(scaledImage, rect.Left, rect.Top);
                    }
                }
            }
        }

        private int DrawSkipOneWidth (SKCanvas canvas, int x, int y, int orgWidth, int height)
        {
            // Doubles the width so the cell covers the next cell in the column, which in
            // GetHeaderColumns is a DontDraw row; 64 becomes 128.
            var width = orgWidth * 2;

            var rect = new SKRect(x, y, width + x, y + height);
            canvas.DrawRect(rect, BackgroundPaint);
            DrawBoarder(canvas, rect, BoarderPaint);

            if (string.IsNullOrEmpty(Text))
            {
                return 0;
            }

            SKRect textBounds;

            if (ResultImage != null)
            {
                var iconRect = new SKRect(x + width - height, y, width + x, y + height);
                DrawImage(canvas, ResultImage, iconRect);
            }

            textBounds = new SKRect();
            ForegroundPaint.MeasureText(Text, ref textBounds);
            var yPos = (height / 2f) + y + (textBounds.Height / 2);
            var xPos = ((width - textBounds.Width)/2) + x;
            canvas.DrawText(Text, xPos, yPos, ForegroundPaint);

            return y + height;
        }

        private int DrawSplitOne (SKCanvas canvas, int x, int y, int width, int height)
        {
            // Twice the band height, so the cell extends into the band of the next column drawn
            // below. The return is still one band, y + height.
            var rect = new SKRect(x, y, width + x, y + (height * 2));
            canvas.DrawRect(rect, BackgroundPaint);
            DrawBoarder(canvas, rect, BoarderPaint);

            if (string.IsNullOrEmpty(Text))
            {
                return 0;
            }

            //Draw image in top
            if (ZoneImage != null)
            {
                // The image is inset 10 pixels on each side: a 64 by 60 cell gives a 44 by 40
                // image.
                var zoneImageRect = new SKRect(x + 10, y + 10, width + x - 10, (y + (height * 2) - 10));
                DrawImage(canvas, ZoneImage, zoneImageRect);
            }

            var textBounds = new SKRect();
            ForegroundPaint.MeasureText(Text, ref textBounds);

            // The baseline sits one text height above the cell bottom, and the left edge is
            // shifted right by the text's own width.
            var yPos = (height * 2) + y - textBounds.Height;
            var xPos = (textBounds.Width) + x;
            canvas.DrawText(Text, xPos, yPos, ForegroundPaint);

            return y + height;
        }

        #endregion
    }
}
