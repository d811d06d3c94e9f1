/*
 * Lays out its rows left to right across one band of the table. Each row gets an equal share of
 * the width, and the method returns the largest value any row reports.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace LANLADOR.ConduitApp.Classes.Generators.Helpers
{
    public class AutoWidthColumn : DrawColumn
    {
        #region Constructors

        public AutoWidthColumn()
        {
            Rows = new List<DrawRow>();
        }

        #endregion

        #region Properties

        public List<DrawRow> Rows { get; set; }

        #endregion

        #region Public Methods

        public override int Draw (SKCanvas canvas, int x, int y, int width, int height)
        {
            var currentMax = 0;

            var currentX = x;
            foreach (var row in Rows)
            {
                // Integer division: 320 wide with 5 rows gives 64 each, and any remainder is
                // dropped. An empty Rows list skips the loop, so nothing is divided and 0 is
                // returned.
                var newHeight = row.Draw(canvas, currentX, y, width / Rows.Count, height);
                currentX = currentX + (width / Rows.Count);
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
