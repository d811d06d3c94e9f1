/*
 * Produces an inspection preview by handing the result, fiber group and the item's image and
 * overlay data to a new InspectionPreviewGenerator, returning whatever SaveImage returns.
 */
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Classes.Generators;
using System.Runtime.CompilerServices;

namespace LANLADOR.ConduitApp.Services
{
    public static class PreviewReportService
    {
        public static string GenerateInspectionPreviewReport(InspectionItem item, InspectionResult result, InspectionPreviewGenerator.FiberGroup group)
        {
            var generator = new InspectionPreviewGenerator();
            // The output name is fixed, so each call passes the same "Preview.jpg" name.
            return generator.SaveImage(result, group, item.ImageData, item.OverlayData, "Preview.jpg");
        }
    }
}
