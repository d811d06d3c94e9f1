/*
 * Draws one table cell: a background fill, then a left-aligned "Name: " label with its value on
 * the same baseline, returning the cell's bottom edge to the caller's layout.
 */
using SkiaSharp;

namespace LANLADOR.ConduitApp.Classes.Generators.Helpers
{
    public class NameValueRow : DrawRow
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

            // An empty name draws only the background and returns 0, so it adds nothing to the
            // measured height.
            if (string.IsNullOrEmpty(Name))
            {
                return 0;
            }

            var textBounds = new SKRect();
            // The ": " suffix is measured together with the name, so the value's offset clears the
            // separator too.
            ForegroundPaint.MeasureText(Name + ": ", ref textBounds);

            // The baseline is the vertical centre plus half the label height; for y=240, height=30
            // and text height 10 it is 240+15+5=260.
            var yText = (height / 2f) + y + (textBounds.Height / 2);
            var xText = x + DEFAULT_PADDING;
            canvas.DrawText(Name + ": ", xText, yText, ForegroundPaint);

            if (Value != null)
            {
                // The value starts 5 pixels after the measured "Name: " label.
                canvas.DrawText(Value, xText + textBounds.Width + 5, yText, ForegroundPaint);
            }
            // Reports the bottom edge, 270 for the same cell.
            return y + height;
        }

        #endregion
    }
}
