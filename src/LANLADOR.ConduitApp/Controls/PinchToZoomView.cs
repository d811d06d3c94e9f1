/*
 * Zooms and pans its Content by changing the content's Scale and TranslationX/Y. The pinch and pan
 * handlers share currentScale and the committed offsets xOffset and yOffset. Each handler writes
 * the translation while its gesture runs and saves it to the offsets only when the gesture
 * completes. Panning does nothing until a pinch has raised the scale above 1.
 */
using System;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Controls
{
    /// <summary>
    /// Shows its Content zoomable: a pinch scales it between 1x and 4x around the pinch point,
    /// and a pan moves it while zoomed, never past its edges. Back at 1x it sits in place again.
    /// </summary>
    public class PinchToZoomView : ContentView
    {
        private const double MaxScale = 4;

        /// <summary>
        /// Kept across pinches; startScale is the content's scale captured when each pinch starts.
        /// </summary>
        private double currentScale = 1;
        private double startScale = 1;
        /// <summary>
        /// The translation saved when the last pinch or pan completed, used as the base for the
        /// next gesture.
        /// </summary>
        private double xOffset;
        private double yOffset;

        public PinchToZoomView()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            // Nothing laid out yet means no size to zoom against.
            if (Content == null || Width <= 0 || Height <= 0 || Content.Width <= 0 || Content.Height <= 0)
                return;

            switch (e.Status)
            {
                case GestureStatus.Started:
                    startScale = Content.Scale;
                    // The top-left anchor makes scaling grow the content right and down, which is
                    // what the clamp ranges below assume.
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    // Each update adds its change times the starting scale. Starting at 1, an
                    // update of 1.1 adds 0.1; starting at 2, the same update adds 0.2.
                    currentScale += (e.Scale - 1) * startScale;
                    currentScale = Math.Max(1, Math.Min(currentScale, MaxScale));

                    // The pinch point, in content coordinates, stays under the fingers.
                    double renderedX = Content.X + xOffset;
                    // ScaleOrigin is a fraction of this view's size, so the content's rendered
                    // offset is turned into the same fraction before the pinch point is moved into
                    // content coordinates.
                    double deltaX = renderedX / Width;
                    double deltaWidth = Width / (Content.Width * startScale);
                    double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    double renderedY = Content.Y + yOffset;
                    double deltaY = renderedY / Height;
                    double deltaHeight = Height / (Content.Height * startScale);
                    double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                    double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                    // The translation stays between -Width*(scale-1) and 0, so no edge of the
                    // scaled content moves inside the view. With Width 300 at 2x the range is
                    // -300..0; at 1x it is 0..0.
                    Content.TranslationX = Clamp(targetX, -Content.Width * (currentScale - 1), 0);
                    Content.TranslationY = Clamp(targetY, -Content.Height * (currentScale - 1), 0);
                    Content.Scale = currentScale;
                    break;
                case GestureStatus.Completed:
                    // Without saving here, the next pan or pinch would start from the old offset
                    // and make the content jump.
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // At 1x there is no room to move, so pans are ignored.
            if (Content == null || Content.Scale <= 1)
                return;

            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    // TotalX is measured from the start of the pan, so it is added to the saved
                    // offset, not to the current translation.
                    Content.TranslationX = Clamp(xOffset + e.TotalX, -Content.Width * (Content.Scale - 1), 0);
                    Content.TranslationY = Clamp(yOffset + e.TotalY, -Content.Height * (Content.Scale - 1), 0);
                    break;
                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(value, max));
        }
    }
}
