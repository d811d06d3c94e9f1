/*
 * Base for one cell inside a column, created with default paints: a blue background, white
 * 12-point antialiased Arial fill text, and a black 0.5-pixel stroke for borders. Subclasses
 * override Draw to paint into the rectangle they are given and return its bottom edge, or 0 when
 * there is nothing to report.
 */
using SkiaSharp;

namespace LANLADOR.ConduitApp.Classes.Generators.Helpers
{
    public class DrawRow
    {
        #region Constructors

        public DrawRow()
        {
            BackgroundPaint = new SKPaint();
            BackgroundPaint.Color = SKColors.Blue;

            ForegroundPaint = new SKPaint();
            ForegroundPaint.Color = SKColors.White;
            ForegroundPaint.TextSize = 12;
            ForegroundPaint.IsAntialias = true;
            ForegroundPaint.IsStroke = false;
            ForegroundPaint.Typeface = SKTypeface.FromFamilyName("Arial");

            BoarderPaint = new SKPaint();
            BoarderPaint.Color = SKColors.Black;
            BoarderPaint.IsAntialias = true;
            BoarderPaint.IsStroke = true;
            BoarderPaint.StrokeWidth = .5f;
        }

        #endregion

        #region Properties

        public SKPaint BackgroundPaint { get; set; }

        public SKPaint BoarderPaint { get; set; }

        public SKPaint ForegroundPaint { get; set; }

        /// <summary>
        /// Virtual so a subclass can compute it; TextRow measures its text instead of using the
        /// stored value.
        /// </summary>
        public virtual float Width { get; set; }

        #endregion

        #region Public Methods

        public virtual int Draw (SKCanvas canvas, int x, int y, int width, int height)
        {
            return 0;
        }

        #endregion
    }
}
