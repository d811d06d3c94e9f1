/*
 * A layout that places every child over the same rectangle and sizes itself to its largest child,
 * so children overlap rather than being stacked or arranged in rows or columns.
 */
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls
{
    public class Panel : Layout<View>
    {
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Rectangle rect = new Rectangle(x, y, width, height);
            for (int i=0; i<Children.Count; i++)
            {
                // Each child gets the panel's full bounds, and its own layout options and margins
                // decide where it sits inside them.
                LayoutChildIntoBoundingRegion(Children[i], rect);
            }
        }
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Size totalRequest = new Size();
            Size totalMinimum = new Size();

            // An explicit WidthRequest or HeightRequest sets a floor, not a cap: with WidthRequest
            // 100 and a child 150 wide, the request becomes 150.
            if (WidthRequest > 0)
            {
                totalRequest.Width = WidthRequest;
            }

            if (HeightRequest > 0)
            {
                totalRequest.Height = HeightRequest;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                // Each child is measured against the panel's whole constraints with margins
                // included, because all children share one region.
                SizeRequest childRequest = Children[i].Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins);

                if (childRequest.Request.Width > totalRequest.Width)
                {
                    totalRequest.Width = childRequest.Request.Width;
                }

                if (childRequest.Request.Height > totalRequest.Height)
                {
                    totalRequest.Height = childRequest.Request.Height;
                }

                // The minimum size is tracked apart from the request and starts at zero, so it
                // takes no floor from WidthRequest or HeightRequest.
                if (childRequest.Minimum.Width > totalMinimum.Width)
                {
                    totalMinimum.Width = childRequest.Minimum.Width;
                }

                if (childRequest.Minimum.Height > totalMinimum.Height)
                {
                    totalMinimum.Height = childRequest.Minimum.Height;
                }
            }
            return new SizeRequest(totalRequest, totalMinimum);
        }
    }
}
