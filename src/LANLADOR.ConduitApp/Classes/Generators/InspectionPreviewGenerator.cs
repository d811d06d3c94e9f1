/*
 * Builds a JPEG preview of a fiber inspection. The inspection image and its overlay are scaled
 * into the top 320 by 240 pixels. Below them is a table of 30-pixel bands: fiber info, the rule
 * title, column headers, two bands per named zone, and the overall result. SaveImage renders
 * everything twice, first on a tall scratch bitmap to learn where the table ends, then on a bitmap
 * cut to that height, and hands the encoded bytes to the app's file save interface. Pass and fail
 * icons and the four zone images are decoded from Base64 resources once in the constructor and
 * reused for each image.
 */
using LANLADOR.ConduitApp.Classes.Generators.Helpers;
using LANLADOR.ConduitApp.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using CommonServiceLocator;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Resources;

namespace LANLADOR.ConduitApp.Classes.Generators
{
    public class InspectionPreviewGenerator
    {
        #region Constructors

        /// <summary>
        /// Byte arrays are held rather than bitmaps, and TextRow decodes them again each time a
        /// cell draws.
        /// </summary>
        public InspectionPreviewGenerator()
        {
            ZoneAImage = Convert.FromBase64String(Base64Images.ZoneA);
            ZoneBImage = Convert.FromBase64String(Base64Images.ZoneB);
            ZoneCImage = Convert.FromBase64String(Base64Images.ZoneC);
            ZoneDImage = Convert.FromBase64String(Base64Images.ZoneD);
            PassImage = Convert.FromBase64String(Base64Images.Pass);
            FailImage = Convert.FromBase64String(Base64Images.Fail);
        }

        #endregion

        #region Properties

        public byte[] FailImage { get; set; }

        public byte[] PassImage { get; set; }

        public byte[] ZoneAImage { get; set; }

        public byte[] ZoneBImage { get; set; }

        public byte[] ZoneCImage { get; set; }

        public byte[] ZoneDImage { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds two header bands whose five cells line up with the five cells of each zone band.
        /// The first holds a blank cell, then Scratches and Defects, each spanning two cells. The
        /// second names Zone, Limit, Detected, Limit, Detected. One gray paint object is shared by
        /// every row, so changing its color affects every header cell.
        /// </summary>
        public List<AutoWidthColumn> GetHeaderColumns ()
        {
            var columns = new List<AutoWidthColumn>();
            var paint = new SKPaint() { Color = SKColors.Gray };

            var column = new AutoWidthColumn();
            column.Rows.Add(new TextRow() { Text = string.Empty, BackgroundPaint = paint });
            column.Rows.Add(new TextRow() { Text = "Scratches", BackgroundPaint = paint, SkipOneWidth = true });
            column.Rows.Add(new TextRow() { Text = string.Empty, BackgroundPaint = paint, DontDraw = true });
            column.Rows.Add(new TextRow() { Text = "Defects", BackgroundPaint = paint, SkipOneWidth = true });
            column.Rows.Add(new TextRow() { Text = string.Empty, BackgroundPaint = paint, DontDraw = true });
            columns.Add(column);

            column = new AutoWidthColumn();
            column.Rows.Add(new TextRow() { Text = "Zone", BackgroundPaint = paint });
            column.Rows.Add(new TextRow() { Text = "Limit", BackgroundPaint = paint });
            column.Rows.Add(new TextRow() { Text = "Detected", BackgroundPaint = paint });
            column.Rows.Add(new TextRow() { Text = "Limit", BackgroundPaint = paint });
            column.Rows.Add(new TextRow() { Text = "Detected", BackgroundPaint = paint });
            columns.Add(column);

            return columns;
        }

        /// <summary>
        /// Saves image, returns path to the image
        /// </summary>
        public string SaveImage (InspectionResult result, FiberGroup group, byte[] resultsImage, byte[] resultsOverlayImage, string name)
        {
            try
            {
                //Add image (needed to check length)
                var bitmap = new SKBitmap(320, 1000);
                var canvas = new SKCanvas(bitmap);
                DrawResultsImageToCanvas(canvas, resultsImage, resultsOverlayImage);
                var tableHeightBitMap = DrawResultsTableToCanvas(canvas, group, result.ZoneInfo, result);
                canvas.Dispose();
                bitmap.Dispose();

                //Resize to correct height
                using (bitmap = new SKBitmap(320, tableHeightBitMap))
                using (canvas = new SKCanvas(bitmap))
                {
                    DrawResultsImageToCanvas(canvas, resultsImage, resultsOverlayImage);
                    DrawResultsTableToCanvas(canvas, group, result.ZoneInfo, result);
                    return SaveBitmapToFile(bitmap, name);
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogger>().Exception($"ResultsImageGenerator SaveImage Failure ", ex, GetType(), nameof(SaveImage));
                throw ex;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Appends in list order, which sets their vertical order in the table.
        /// </summary>
        private void AddColumns (DrawTable table, List<AutoWidthColumn> columns)
        {
            foreach (var column in columns)
            {
                table.Columns.Add(column);
            }
        }

        private void AddInfoPanelToTable (DrawTable table, FiberGroup fiberGroup, string overallResult)
        {
            // The first band pairs Project with Fiber Group. The second pairs Fiber Number with
            // the translated pass or fail text, or an empty value when the overall result is
            // neither P nor F.
            table.Columns.Add(DualNameValueColumn("Project", fiberGroup?.Project, "Fiber Group", fiberGroup.Group));
            if (overallResult == "P")
                table.Columns.Add(DualNameValueColumn("Fiber Number", fiberGroup.Number.ToString(), "Results", Translations.Pass));
            else if (overallResult == "F")
                table.Columns.Add(DualNameValueColumn("Fiber Number", fiberGroup.Number.ToString(), "Results", Translations.Fail));
            else
                table.Columns.Add(DualNameValueColumn("Fiber Number", fiberGroup.Number.ToString(), "Results", string.Empty));
        }

        private void DrawResultsImageToCanvas (SKCanvas canvas, byte[] resultsImageBytes, byte[] overlayImageBytes)
        {
            try
            {
                // The results image is stretched to 320 by 240 regardless of its aspect ratio. The
                // overlay is stretched onto the same rectangle afterwards, so it draws on top.
                var resultsBitmap = SKBitmap.Decode(resultsImageBytes);
                var resultsImage = SKImage.FromBitmap(resultsBitmap);
                var sourceRect = new SKRect(0, 0, resultsImage.Width, resultsImage.Height);
                var destinationRect = new SKRect(0, 0, 320, 240);
                canvas.DrawImage(resultsImage, sourceRect, destinationRect);

                var overlayImage = SKBitmap.Decode(overlayImageBytes);
                var sourceOverlayRect = new SKRect(0, 0, overlayImage.Width, overlayImage.Height);
                var overlayImageRef = SKImage.FromBitmap(overlayImage);
                canvas.DrawImage(overlayImageRef, sourceOverlayRect, destinationRect);
                overlayImageRef.Dispose();
                overlayImage.Dispose();
                resultsImage.Dispose();
                resultsBitmap.Dispose();
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogger>().Exception($"ResultsImageGenerator DrawResultsImageToCanvas Failure ", ex, GetType(), nameof(DrawResultsImageToCanvas));
                throw ex;
            }
        }

        private int DrawResultsTableToCanvas (SKCanvas canvas, FiberGroup group, ZoneInfo info, InspectionResult result)
        {
            try
            {
                // Band order is fixed: info panel, title, headers, zones A to D, then result. When
                // info is null, AddInfoPanelToTable gets a null result and shows an empty Results
                // value.
                var table = new DrawTable();
                AddInfoPanelToTable(table, group, info?.OverallResult);
                // When no standard rule applies, N is passed so the title is gray and the result
                // band stays blank.
                if (result.RuleApplied == Translations.DataStorage_EfiStandard_NONE_Id)
                {
                    table.Columns.Add(GetTitleColumn(result.RuleApplied, "N"));
                }
                else
                {
                    table.Columns.Add(GetTitleColumn(result.RuleApplied, result.Passed.ToString()));
                }
                
                foreach (var column in GetHeaderColumns())
                {
                    table.Columns.Add(column);
                }

                if (info != null)
                {
                    // Zones without a name are left out entirely, so the table and the saved image
                    // shrink by two bands, 60 pixels, for each missing zone.
                    if (!string.IsNullOrEmpty(info.ZoneA?.Name))
                    {
                        AddColumns(table, GetZoneColumns("A", info.ZoneA, ZoneAImage));
                    }
                    if (!string.IsNullOrEmpty(info.ZoneB?.Name))
                    {
                        AddColumns(table, GetZoneColumns("B", info.ZoneB, ZoneBImage));
                    }
                    if (!string.IsNullOrEmpty(info.ZoneC?.Name))
                    {
                        AddColumns(table, GetZoneColumns("C", info.ZoneC, ZoneCImage));
                    }
                    if (!string.IsNullOrEmpty(info.ZoneD?.Name))
                    {
                        AddColumns(table, GetZoneColumns("D", info.ZoneD, ZoneDImage));
                    }
                }

                if (result.RuleApplied == Translations.DataStorage_EfiStandard_NONE_Id)
                {
                    table.Columns.Add(GetResultColumn("N"));

                }
                else
                {
                    table.Columns.Add(GetResultColumn(result.Passed.ToString()));

                }
                // The table starts at y 240, just below the image, and its return becomes the
                // bitmap height in SaveImage.
                return table.Draw(canvas, 0, 240, 320, 450);
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogger>().Exception($"ResultsImageGenerator DrawResultsImageToCanvas Failure ", ex, GetType(), nameof(DrawResultsTableToCanvas));
                throw ex;
            }
        }

        /// <summary>
        /// Band with two name and value cells side by side, each half the width. Black foreground
        /// and white background are set on each cell's own paints.
        /// </summary>
        private AutoWidthColumn DualNameValueColumn (string name, string value, string name1, string value1)
        {
            var column = new AutoWidthColumn();
            var nvr = new NameValueRow()
            {
                Name = name,
                Value = value
            };
            nvr.ForegroundPaint.Color = SKColors.Black;
            nvr.BackgroundPaint.Color = SKColors.White;
            column.Rows.Add(nvr);

            var nvr1 = new NameValueRow()
            {
                Name = name1,
                Value = value1
            };

            nvr1.ForegroundPaint.Color = SKColors.Black;
            nvr1.BackgroundPaint.Color = SKColors.White;
            column.Rows.Add(nvr1);
            return column;
        }

        /// <summary>
        /// Single full-width result cell. P shows the pass icon and translated pass text in green,
        /// F shows the fail icon and red fail text, and anything else is blank. Text is 22 points
        /// on a white background.
        /// </summary>
        private AutoWidthColumn GetResultColumn (string results)
        {
            var column = new AutoWidthColumn();
            TextRow r = null;
            if (results == "P")
            {
                r = new TextRow()
                {
                    ResultImage = PassImage
                };
                r.Text = Translations.Pass;
                r.ForegroundPaint.Color = SKColors.Green;
            }
            else if (results == "F")
            {
                r = new TextRow()
                {
                    ResultImage = FailImage
                };
                r.Text = Translations.Fail;
                r.ForegroundPaint.Color = SKColors.Red;
            }
            else
            {
                // No icon here, and the empty text makes the cell return 0 after painting only its
                // background and border.
                r = new TextRow();
                r.Text = string.Empty;
                r.ForegroundPaint.Color = SKColors.Black;
            }
            r.ForegroundPaint.TextSize = 22;
            r.BackgroundPaint = new SKPaint() { Color = SKColors.White };
            column.Rows.Add(r);
            return column;
        }

        /// <summary>
        /// Full-width title band showing the rule name in the default white text, on green for P,
        /// red for F and gray otherwise.
        /// </summary>
        public AutoWidthColumn GetTitleColumn (string rule, string result)
        {
            var title = new TextRow();
            title.Text = rule;
            if (result == "P")
            {
                title.BackgroundPaint = new SKPaint() { Color = SKColors.Green };
            }
            else if (result == "F")
            {
                title.BackgroundPaint = new SKPaint() { Color = SKColors.Red };
            }
            else
            {
                title.BackgroundPaint = new SKPaint() { Color = SKColors.Gray };
            }
            return new AutoWidthColumn()
            {
                Rows = { title }
            };
        }

        /// <summary>
        /// Five cells aligned with the header: zone name, scratch limit, scratch detected, defect
        /// limit and defect detected. The two detected cells are green for P, red for F and black
        /// otherwise. One white paint object is shared across all five cells.
        /// </summary>
        private AutoWidthColumn GetZoneColumn (string zoneName, string scratchLimit, string scratchDetected, char scratchPass,
                                           string defectLimit, string defectDetected, char defectPass,
                                           bool dontDraw, bool splitOne, byte[] zoneImage = null)
        {
            var table = new AutoWidthColumn();

            var paint = new SKPaint() { Color = SKColors.White };

            var zone = new TextRow() { Text = zoneName, ZoneImage = zoneImage };
            zone.ForegroundPaint.Color = SKColors.Black;
            zone.BackgroundPaint = paint;
            // SplitOne makes the zone cell double height with the zone image; DontDraw hides it,
            // leaving the previous band's tall cell visible.
            zone.SplitOne = splitOne;
            zone.DontDraw = dontDraw;
            table.Rows.Add(zone);

            var sl = new TextRow() { Text = scratchLimit };
            sl.BackgroundPaint = paint;
            sl.ForegroundPaint.Color = SKColors.Black;
            table.Rows.Add(sl);

            var sd = new TextRow() { Text = scratchDetected };
            if (scratchPass == 'P')
            {
                sd.ForegroundPaint.Color = SKColors.Green;
            }
            else if (scratchPass == 'F')
            {
                sd.ForegroundPaint.Color = SKColors.Red;
            }
            else
            {
                sd.ForegroundPaint.Color = SKColors.Black;
            }
            sd.BackgroundPaint = paint;
            table.Rows.Add(sd);

            var dl = new TextRow() { Text = defectLimit };
            dl.ForegroundPaint.Color = SKColors.Black;
            dl.BackgroundPaint = paint;
            table.Rows.Add(dl);

            var dd = new TextRow() { Text = defectDetected };
            dd.BackgroundPaint = paint;
            if (defectPass == 'P')
            {
                dd.ForegroundPaint.Color = SKColors.Green;
            }
            else if (defectPass == 'F')
            {
                dd.ForegroundPaint.Color = SKColors.Red;
            }
            else
            {
                dd.ForegroundPaint.Color = SKColors.Black;
            }
            table.Rows.Add(dd);

            return table;
        }

        private List<AutoWidthColumn> GetZoneColumns (string zoneName, ZoneInfo.Zone info, byte[] zoneImage)
        {
            // Two bands per zone, one for each limit set. The first draws the zone cell across
            // both bands with the image. The second must follow it directly and hides its zone
            // cell, so the spanning cell is not painted over.
            return new List<AutoWidthColumn>()
            {
                GetZoneColumn (zoneName, info.ScratchLimit1, info.ScratchLimit1Detected, info.ScratchLimit1Failed,
                                              info.DefectLimit1, info.DefectLimit1Detected, info.DefectLimit1Failed,
                                              false, true, zoneImage),
                GetZoneColumn (zoneName, info.ScratchLimit2, info.ScratchLimit2Detected, info.ScratchLimit2Failed,
                                              info.DefectLimit2, info.DefectLimit2Detected, info.DefectLimit2Failed,
                                              true, false)
            };
        }

        /// <summary>
        /// Single-cell variant of DualNameValueColumn that spans the full width.
        /// </summary>
        private AutoWidthColumn NameValueColumn (string name, string value)
        {
            var column = new AutoWidthColumn();
            var nvr = new NameValueRow()
            {
                Name = name,
                Value = value
            };
            nvr.ForegroundPaint.Color = SKColors.Black;
            nvr.BackgroundPaint.Color = SKColors.White;
            column.Rows.Add(nvr);
            return column;
        }

        /// <summary>
        /// Returns a new bitmap with width and height swapped, so 320 by 1000 becomes 1000 by 320.
        /// Translating to the right edge before rotating 90 degrees clockwise keeps the content
        /// inside it. The caller owns and disposes the result.
        /// </summary>
        private SKBitmap Rotate (SKBitmap bitmap)
        {
            var rotatedBitmap = new SKBitmap(bitmap.Height, bitmap.Width);
            using (var canvas = new SKCanvas(rotatedBitmap))
            {
                canvas.Translate(rotatedBitmap.Width, 0);
                canvas.RotateDegrees(90);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            return rotatedBitmap;
        }

        private string SaveBitmapToFile (SKBitmap bitmap, string name)
        {
            var image = SKImage.FromBitmap(bitmap);
            // JPEG at quality 100; the encoded bytes are copied out before the image and the data
            // are disposed.
            var imageData = image.Encode(SKEncodedImageFormat.Jpeg, 100);
            var bytes = imageData.ToArray();
            imageData.Dispose();
            image.Dispose();

            var path = string.Empty;
            try
            {
                // Stored under ExportDirectory combined with the given name, and the path returned
                // by the save interface is passed back through SaveImage.
                path = global::ConduitApp.App.FileSaveInterface.Save(Path.Combine("ExportDirectory", name), bytes);
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogger>().Exception($"ResultsImageGenerator SaveBitmapToFile Failure ", ex, GetType(), nameof(SaveBitmapToFile));
                throw ex;
            }

            return path;
        }

        #endregion

        /// <summary>
        /// Fiber identity shown in the info panel; Number is already a string.
        /// </summary>
        public class FiberGroup
        {
            public string Group;
            public string Number;
            public string Project;
        }
    }
}
