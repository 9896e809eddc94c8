using System;
using System.Globalization;
using System.Text;


namespace CalreLor.Core.Report.LabelPrint.JScript
{
    /// <summary>
    /// Builds J Scripts.
    /// </summary>
    public static class JScriptBuilder
    {
        #region Public Methods
        /// <summary>
        /// Creates a print script.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="texts">The texts.</param>
        /// <returns>The script.</returns>
        public static string CreateScript(Settings settings, string jobName = null, params string[] texts)
        {
            var builder = new StringBuilder();

            // The header must come before the text lines, because those lines refer to units and
            // the label set up there.
            SetHeader(builder, settings, jobName);
            SetTexts(builder, settings, texts);

            return builder.ToString();
        }

        /// <summary>
        /// Creates the material test print script.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="jobName">Name of the job.</param>
        /// <returns>The script.</returns>
        public static string CreateMaterialTestPrintScript(Settings settings, string jobName = null)
        {
            var builder = new StringBuilder();

            SetHeader(builder, settings, jobName);

            var material = settings.Material;

            // A material without areas still gets one pass, using the synthesized area from
            // GetArea(0).
            var count = material.LabelAreasCount;
            // if no area is defined take all
            if (count == 0)
                count = 1;

            for (var areaIndex = 0; areaIndex < count; areaIndex++)
            {
                // get area index
                var area = material.GetArea(areaIndex);
                var x1 = area.Offset.X1.ToInvariantString();
                var x2 = area.Offset.X2.ToInvariantString();
                var width = area.Size.Width.ToInvariantString();
                var height = area.Size.Height.ToInvariantString();

                // Example: offset (2,1) and size 20x8 give "G 2,1,0;R:20,8,1,1".
                builder.AppendLine(
                    $"G {x1},{x2},0;" +
                    $"R:{width},{height},1,1");
            }

            SetAmountOfLabels(builder, 1);

            return builder.ToString();
        }


        #endregion
        #region Private Methods
        /// <summary>
        /// Begins the job.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="jobName">Name of the job.</param>
        private static void BeginJob(StringBuilder builder, string jobName)
        {
            if (string.IsNullOrEmpty(jobName))
            {
                builder.AppendLine($"J");
            }
            else
            {
                builder.AppendLine($"J {jobName}");
            }
        }

        /// <summary>
        /// Gets the name of the named area.
        /// </summary>
        private static LabelArea GetNamedArea(Settings settings, int areaIndex, out string areaName)
        {
            var area = settings.Material.GetArea(areaIndex);
            // Names follow the index, so area 0 is "area0". Later labels refer back to these
            // names.
            areaName = $"area{areaIndex}";
            return area;
        }
        /// <summary>
        /// Gets the text offset for the orientation center.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="textHeight">Height of the text.</param>
        /// <param name="area">The area.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>True if going to fit.</returns>
        private static bool GetTextOffset(string text, int textHeight, LabelArea area, out double x, out double y)
        {
            x = 0;
            y = 0;

            if (string.IsNullOrEmpty(text))
                return false;
            if (textHeight <= 0)
                return false;
            // Text higher than the area is rejected, and so is empty text or a non-positive
            // height.
            if (area.Size.Height < textHeight)
                return false;

            // height * aspect ratio of GOTHIC.FNT
            var width = textHeight / 1.618 * text.Length;
            // Width is estimated per character. For example, height 3 with 10 characters gives
            // 3/1.618*10 ≈ 18.54. In a 20x8 area this gives x ≈ 0.73 and y = 2.5, before the area
            // offset is added.
            if (width > area.Size.Width)
                return false;

            // center it
            x = (area.Size.Width - width) / 2;
            y = (area.Size.Height - textHeight) / 2;

            x += area.Offset.X1;
            y += area.Offset.X2;

            return true;
        }

        /// <summary>
        /// Sets the size of the label.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="settings">The settings.</param>
        private static void SetLabelSize(StringBuilder builder, Settings settings)
        {
            var material = settings.Material;
            if (material == null)
            {
                // not set
                return;
            }

            var sb = new StringBuilder();

            sb.Append("S ");
            if (!string.IsNullOrEmpty(material.PhotocellType))
            {
                sb.Append(material.PhotocellType);
                sb.Append(";");
            }

            // zero point offset of actual labels to print area
            sb.Append(material.ZeroPointOffset.X1.ToInvariantString());
            sb.Append(",");
            sb.Append(material.ZeroPointOffset.X2.ToInvariantString());
            sb.Append(",");

            // label length
            sb.Append(material.LabelSize.Height.ToInvariantString());
            sb.Append(",");

            // label pitch -- length + gap
            sb.Append((material.LabelSize.Height + material.Gap).ToInvariantString());

            sb.Append(",");
            // vertical backfeed -- 0,50,99
            sb.Append("99"); // backfeed after printing;

            builder.AppendLine(sb.ToString());
        }

        /// <summary>
        /// Sets the amount of labels.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="labels">The amount of labels.</param>
        private static void SetAmountOfLabels(StringBuilder builder, int labels)
        {
            builder.AppendLine($"A {labels}");
        }

        /// <summary>
        /// Sets the header.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="settings">The settings.</param>
        private static void SetHeader(StringBuilder builder, Settings settings, string jobName)
        {
            // The measurement line comes first, so every later number is read in that unit. The
            // header order is m, J, H, S, O.
            SetMeasurement(builder, settings.Measurement);
            BeginJob(builder, jobName);
            SetHeat(builder, settings);
            SetLabelSize(builder, settings);
            SetPrintOptions(builder, settings);
        }

        /// <summary>
        /// Sets the heat.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="settings">The settings.</param>
        private static void SetHeat(StringBuilder builder, Settings settings)
        {
            var heat = settings.Heat;

            var printing = heat.PrintingMethod == PrintingMethod.DirectThermal ? "D" : "T";

            var ribbonSaver = heat.EnableRibbonSaver ? "R1" : "R0";

            var heatValue = heat.Value;
            // The heat value is clamped to the range -10 to 10.
            if (heatValue > 10) heatValue = 10;
            else if (heatValue < -10) heatValue = -10;

            builder.AppendLine($"H {heat.Speed},{heatValue},{printing},{ribbonSaver},B{heat.BackFeedSpeed}");
        }

        /// <summary>
        /// Sets the measurement.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="measurement">The measurement.</param>
        /// <exception cref="NotSupportedException">Measurement {measurement} is not supported.</exception>
        private static void SetMeasurement(StringBuilder builder, Measurement measurement)
        {
            switch (measurement)
            {
                case Measurement.Milimeters:
                    builder.AppendLine($"m m");
                    break;
                case Measurement.Inches:
                    builder.AppendLine($"m i");
                    break;
                default:
                    // Only millimetres and inches are written. Any other value aborts script
                    // creation.
                    throw new NotSupportedException($"Measurement {measurement} is not supported.");
            }
        }

        /// <summary>
        ///     Sets the print options.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="settings">The settings.</param>
        private static void SetPrintOptions(StringBuilder builder, Settings settings)
        {
            var printOptions = string.Empty;

            // Without a material, no options line is written, even if options are set.
            if (settings.Material == null)
                return;

            if (settings.PrintOptions.Rotate)
            {
                printOptions += " R";
            }

            if (settings.PrintOptions.TearOffMode)
            {
                printOptions += " T";
            }

            if (!string.IsNullOrEmpty(printOptions))
                builder.AppendLine("O" + printOptions);
        }

        /// <summary>
        /// Sets the texts.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="texts">The texts.</param>
        private static int SetTexts(StringBuilder builder, Settings settings, string[] texts)
        {
            if (texts == null || texts.Length == 0)
                return 0;

            // Material is dereferenced here without a null check, so callers must set it.
            var areaCount = settings.Material.LabelAreasCount;

            // if no area is defined take all
            if (areaCount == 0)
                areaCount = 1;

            var currentAreaIndex = 0;

            var currentArea = GetNamedArea(settings, currentAreaIndex, out string areaName);
            var currentLabel = 1;

            var isPrinted = false;

            // Text that does not fit is skipped without using up an area, so the next text goes
            // into the same area.
            foreach (var text in texts)
            {
                // get area index
                if (currentAreaIndex > 0)
                {
                    // if we need to skip an area, e.g. not printed
                    currentArea = GetNamedArea(settings, currentAreaIndex, out areaName);
                }

                if (GetTextOffset(text, settings.TextHeight, currentArea, out double x, out double y))
                {
                    isPrinted = true;
                    // draw text
                    if (currentLabel == 1)
                    {
                        builder.AppendLine(
                            $"T:{areaName}; {x.ToInvariantString()}, {y.ToInvariantString()}, 0, 3, {settings.TextHeight}; {text}");
                    }
                    else
                    {
                        // here the area set before is reused
                        builder.AppendLine($"R {areaName};{text}");
                    }


                    currentAreaIndex++;
                    // After the last area of a label, "A 1" prints that label and filling starts
                    // again at area 0.
                    if (currentAreaIndex + 1 > areaCount)
                    {
                        // reset
                        currentAreaIndex = 0;
                        currentLabel++;
                        SetAmountOfLabels(builder, 1);

                        currentArea = GetNamedArea(settings, currentAreaIndex, out areaName);
                    }
                }
            }

            // For a partly filled last label, the remaining areas get empty text and then the
            // label is printed.
            if (currentAreaIndex != 0)
            {
                if (currentLabel > 1 && currentAreaIndex < areaCount)
                {
                    for (var i = currentAreaIndex; i < areaCount; i++)
                    {
                        GetNamedArea(settings, i, out areaName);
                        builder.AppendLine($"R {areaName};");
                    }
                }
                // tear off after label.
                SetAmountOfLabels(builder, 1);
                
            }

            return isPrinted ? currentLabel : 0;
        }


        #endregion

        #region Private static Methods
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator. A comma would split a value into
        /// two script fields.
        /// </summary>
        private static string ToInvariantString(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
