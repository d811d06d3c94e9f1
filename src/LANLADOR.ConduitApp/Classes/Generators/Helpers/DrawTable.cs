/*
 * Stacks its columns top to bottom, each in a band of ColumnHeight pixels starting at y. It
 * returns the largest value any column reports, which the caller uses as the image height.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace LANLADOR.ConduitApp.Classes.Generators.Helpers
{
    public class DrawTable
    {
        #region Properties

        public int ColumnHeight { get; set; } = 30;

        public List<DrawColumn> Columns { get; set; } = new List<DrawColumn>();

        #endregion

        #region Public Methods

        /// <summary>
        /// The height argument does not affect layout, since every band is ColumnHeight tall.
        /// Example: starting at y 240 with 14 columns, the last band starts at 630.
        /// </summary>
        public int Draw (SKCanvas canvas, int x, int y, int width, int height)
        {
            var currentMax = 0;

            var currentY = y;
            foreach (var column in Columns)
            {
                var newHeight = column.Draw(canvas, x, currentY, width, ColumnHeight);
                currentY = currentY + ColumnHeight;
                if (newHeight > currentMax)
                {
                    currentMax = newHeight;
                }
            }
            return currentMax;
        }

        #endregion
    }
}
