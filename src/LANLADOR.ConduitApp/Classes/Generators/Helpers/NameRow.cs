/*
 * Cell that fills its rectangle with the background paint and writes Name left-aligned with 10
 * pixels of padding, vertically centred. Value is held but not drawn here.
 */
using SkiaSharp;

namespace LANLADOR.ConduitApp.Classes.Generators.Helpers
{
    public class NameRow : DrawRow
    {
        #region Fields

        private int DEFAULT_PADDING = 10;

        #endregion

        #region Properties

        #region Public Properties

        public string Name { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        #endregion

        #endregion

        #region Public Methods

        public override int Draw (SKCanvas canvas, int x, int y, int width, int height)
        {
            var rect = new SKRect(x, y, width + x, y + height);
            canvas.DrawRect(rect, BackgroundPaint);

            // With no name only the background is painted and 0 is returned, so this cell does not
            // raise the column's maximum.
            if (string.IsNullOrEmpty(Name))
            {
                return 0;
            }

            var textBounds = new SKRect();
            ForegroundPaint.MeasureText(Name, ref textBounds);
            // The baseline sits half the text height below the cell's middle: y 240, height 30 and
            // text 9 tall give 259.5.
            var yText = (height / 2f) + y + (textBounds.Height / 2);
            var xText = x + DEFAULT_PADDING;
            canvas.DrawText(Name, xText, yText, ForegroundPaint);

            return y + height;
        }

        #endregion
    }
}
