/*
 * Base for the horizontal bands that DrawTable stacks. It holds a blue background paint and a
 * white 12-point antialiased fill text paint, and subclasses supply the layout.
 */
using SkiaSharp;

namespace LANLADOR.ConduitApp.Classes.Generators.Helpers
{
    public class DrawColumn
    {
        #region Constructors

        public DrawColumn()
        {
            BackgroundPaint = new SKPaint();
            BackgroundPaint.Color = SKColors.Blue;

            ForegroundPaint = new SKPaint();
            ForegroundPaint.Color = SKColors.White;
            ForegroundPaint.TextSize = 12;
            ForegroundPaint.IsAntialias = true;
            ForegroundPaint.IsStroke = false;
        }

        #endregion

        #region Properties

        public SKPaint BackgroundPaint { get; set; }

        public SKPaint ForegroundPaint { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Callers treat the return as a bottom coordinate, where 0 means nothing to report.
        /// </summary>
        public virtual int Draw (SKCanvas canvas, int x, int y, int width, int height)
        {
            return 0;
        }

        #endregion
    }
}
