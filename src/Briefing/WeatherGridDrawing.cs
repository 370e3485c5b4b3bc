/*
 * Draws the wind, visibility, weather and cloud cells of a weather grid. Each method lays text out
 * in lines or columns inside the given bounds. Line height comes from measuring a fixed sample
 * string. Items are shown in red when a WeatherWarningOptions threshold or check marks them bad.
 * DrawVisibilityCell uses GetVisibilityItemCount to size its columns, and DrawCloudCell builds a
 * GraphicsTable that it measures and draws through the DrawingContext.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Drawing;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Static class containing methods to provide drawing functionality for the BriefingDialog's WeatherGrid.
	/// </summary>
	internal static class WeatherGridDrawing
	{
		/// <summary>
		/// Draws the information necessary for the WeatherGrid 'Wind' cell.
		/// </summary>
		public static void DrawWindCell(Graphics graphics, Rectangle bounds, Font font, TextFormattingInformation textFormat, Color foreColor, WindInformation wind)
		{
			// A null wind draws nothing in the cell.
			if (wind != null)
			{
				// Any direction type other than Values takes the variable-wind branch, which draws
				// text only and no wind symbol.
				if (wind.DirectionType == WindDirectionType.Values)
				{
					string info;
					// A zero speed still draws the wind symbol below; only the text becomes NIL,
					// whatever the direction.
					if (wind.Speed == 0)
						info = "NIL";
					else
					{
						// Speeds are padded to two digits, so speed 5 with gust 15 gives
						// "<angle>/05G15"; a zero gust adds no G part.
						info = FormattingOptions.Default.FormatAngle(wind.Direction) + "/" + wind.Speed.ToString("00");
						if (wind.GustSpeed != 0)
							info += "G" + wind.GustSpeed.ToString("00");
					}

					// In a wide cell the symbol fills a square of side Height at the left. For
					// 100x40 bounds it is centred at (X+20, Y+20) with radius 20 minus the scaled
					// 2, and the text starts Height plus scaled 4 from X. The text is always blue,
					// not foreColor.
					if (bounds.Width > bounds.Height) // If wider than high it is wider then one line, so we will draw the wind triange to the left
					{
						int windSpace = (bounds.Height / 2) - ScaledRendering.ScaleInt(2);
						WeatherDrawing.DrawWind(graphics, new PointF(bounds.X + bounds.Height / 2, bounds.Y + bounds.Height / 2), windSpace, new Velocity(wind.Direction, wind.Speed));
						int infoSpace = bounds.Height + ScaledRendering.ScaleInt(4);	// Need 4 pixels around for not covering the wind triangle
						IndependentText.DrawText(graphics, info, font, new Rectangle(bounds.X + infoSpace, bounds.Y, bounds.Width - infoSpace, bounds.Height), textFormat, Color.Blue);						
					}
					else	// Otherwise draw it on the top
					{
						// In a tall cell the symbol fills a square of side Width at the top, and
						// one measured text line goes below it.
						int windSpace = (bounds.Width / 2) - ScaledRendering.ScaleInt(2);
						WeatherDrawing.DrawWind(graphics, new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Width / 2), windSpace, new Velocity(wind.Direction, wind.Speed));
						int infoSpace = bounds.Width + ScaledRendering.ScaleInt(4);	// We need four pixels around for not covering the wind triangle
						Size textSize = IndependentText.MeasureText(graphics, info, font, textFormat);
						IndependentText.DrawText(graphics, info, font, new Rectangle(bounds.X, bounds.Y + infoSpace, bounds.Width, textSize.Height), textFormat, Color.Blue);
					}
				}
				else
				{
					// The variable wind shows as two lines, "Variable" and then range and speed,
					// in foreColor with no symbol.
					string text = "Variable\r\n" + FormattingOptions.Default.FormatAngle(wind.VariableStart) + "-" + FormattingOptions.Default.FormatAngle(wind.VariableEnd) + "/" + wind.Speed.ToString("00");
					IndependentText.DrawText(graphics, text, font, bounds, textFormat, foreColor);
				}
			}
		}

		/// <summary>
		/// Gets the number of visiblity items.
		/// </summary>
		/// <param name="prevailing">The prevailing visibility.</param>
		/// <param name="visibility">The visibility collection.</param>
		/// <param name="rvrs">The runway visual ranges.</param>
		/// <param name="vertical">The vertical visibility.</param>
		/// <returns></returns>
		public static int GetVisibilityItemCount(VisibilityInformation prevailing, ICollection<VisibilityInformation> visibility, ICollection<RunwayVisualRange> rvrs, VerticalVisibility vertical)
		{
			// Counts one line per drawn item: prevailing, each directional entry, each RVR and
			// vertical visibility. Non-directional entries are not counted. visibility and rvrs
			// must be non-null because both are read. Example: prevailing, two directional, one
			// plain entry and one RVR gives 4.
			int count = 0;
			if (prevailing != null)
				count = 1;
			foreach (VisibilityInformation vis in visibility)
			{
				if (vis.DirectionSpecified)
					count++;
			}
			count += rvrs.Count;
			if (vertical != null)
				count++;

			return count;
		}
		
		/// <summary>
		/// Draws the information necessary for the WeatherGrid 'Visibility' cell.
		/// </summary>
		public static void DrawVisibilityCell(Graphics graphics, Rectangle bounds, Font font, TextFormattingInformation textFormat, Color foreColor, VisibilityInformation prevailing, ICollection<VisibilityInformation> visibility, ICollection<RunwayVisualRange> rvrs, VerticalVisibility vertical, WeatherWarningOptions options)
		{
			// Measuring the whole alphabet gives one shared line height, so every line has the
			// same spacing whatever its text.
			int lineHeight = IndependentText.MeasureText(graphics, "abcdefghijklmnopqrstuvwxyz", font, textFormat).Height;
			Rectangle lineBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, lineHeight);
			int visibilityItemCount = GetVisibilityItemCount(prevailing, visibility, rvrs, vertical);
			// With no items, nothing is drawn.
			if (visibilityItemCount != 0)
			{
				// Max two shown per line, so we round up
				int maxLineItems = (int)Math.Round(Math.Ceiling((double)visibilityItemCount / 2));
				// Each column holds two lines, so 4 items give 2 columns of half the width and 5
				// items give 3 columns of a third.
				lineBounds.Width = bounds.Width / maxLineItems;
				if (prevailing != null)
				{
					// Prevailing visibility is labelled "Prevailing" only when at least one
					// directional entry exists; otherwise it is labelled "Visibility".
					bool prevailingDirection = false;
					foreach (VisibilityInformation vis in visibility)
						prevailingDirection = prevailingDirection || vis.DirectionSpecified;

					string text = FormattingOptions.Default.FormatVisibility(prevailing.Value);
					if (prevailingDirection)
						text = "Prevailing: " + text;
					else
						text = "Visibility: " + text;

					// If prevailing visibility is below the good visibility threshold, color it red
					Color color = prevailing.Value < options.GoodHorizontalVisibility ? Color.Red : foreColor;
					IndependentText.DrawText(graphics, text, font, lineBounds, textFormat, color);
					lineBounds.Offset(0, lineBounds.Height);
				}

				// isLeft starts as if already flipped for the prevailing line when there is one; each time
				// it turns false, the next line moves to the top of the next column.
				bool isLeft = prevailing != null;
				// Entries without a direction are skipped here, in line with how
				// GetVisibilityItemCount counts them.
				foreach (VisibilityInformation vis in visibility)
				{
					if (vis.DirectionSpecified)
					{
						Color color = vis.Value < options.GoodHorizontalVisibility ? Color.Red : foreColor;
						IndependentText.DrawText(graphics, vis.Direction.ToString() + ": " + FormattingOptions.Default.FormatVisibility(vis.Value), font, lineBounds, textFormat, color);
						lineBounds.Offset(0, lineBounds.Height);
						isLeft = !isLeft;
						if (!isLeft)
							lineBounds.Location = new Point(lineBounds.X + lineBounds.Width, bounds.Y);
					}
				}
				foreach (RunwayVisualRange rvr in rvrs)
				{
					// Example: runway "27", 600 with LessThan, no upper value and Increasing gives
					// "Runway 27: <600m (increasing)". With an upper value of 800 it gives "Runway
					// 27: Between 600m and 800m".
					string rvrText = "Runway " + rvr.RunwayIdentifier + ": ";
					// A NaN upper value means a single value rather than a range.
					if (!double.IsNaN(rvr.UpperValueInMetres))
						rvrText += "Between ";

					if (rvr.ValueQuantifier == RunwayVisualRangeValueQuantifier.LessThan)
						rvrText += "<";
					else if (rvr.ValueQuantifier == RunwayVisualRangeValueQuantifier.MoreThan)
						rvrText += ">";
					// "n0" uses the current culture's group separator, so 1500 may appear as
					// "1,500m".
					rvrText += rvr.ValueInMetres.ToString("n0") + "m";
					if (!double.IsNaN(rvr.UpperValueInMetres))
					{
						rvrText += " and ";
						if (rvr.UpperValueQuantifier == RunwayVisualRangeValueQuantifier.LessThan)
							rvrText += "<";
						else if (rvr.UpperValueQuantifier == RunwayVisualRangeValueQuantifier.MoreThan)
							rvrText += ">";
						rvrText += rvr.UpperValueInMetres.ToString("n0") + "m";
					}
					if (rvr.Tendency == RunwayVisualRangeTendency.Increasing)
						rvrText += " (increasing)";
					else if (rvr.Tendency == RunwayVisualRangeTendency.Decreasing)
						rvrText += " (decreasing)";
					// RVR lines are never turned red; they always use foreColor.
					IndependentText.DrawText(graphics, rvrText, font, lineBounds, textFormat, foreColor);
					lineBounds.Offset(0, lineBounds.Height);
					isLeft = !isLeft;
					if (!isLeft)
						lineBounds.Location = new Point(lineBounds.X + lineBounds.Width, bounds.Y);
				}
				if (vertical != null)
				{
					// -1 means Undefined. Any other value is in hundreds of feet, so 3 is passed
					// on as 300.
					string text = "Vertical Visibility: " + (vertical.VisibilityHundredsOfFeet == -1 ? "Undefined" : FormattingOptions.Default.FormatVerticalDistance(vertical.VisibilityHundredsOfFeet * 100));
					IndependentText.DrawText(graphics, text, font, lineBounds, textFormat, foreColor);
					lineBounds.Offset(0, lineBounds.Height);
					isLeft = !isLeft;
					if (!isLeft)
						lineBounds.Location = new Point(lineBounds.X + lineBounds.Width, bounds.Y);
				}
			}
		}

		/// <summary>
		/// Draws the information necessary for the WeatherGrid 'Weather' cell.
		/// </summary>
		public static void DrawWeatherCell(Graphics graphics, Rectangle bounds, Font font, TextFormattingInformation textFormat, Color foreColor, ICollection<WeatherInformation> weatherInformation, IEnumerable<CloudInformation> clouds, CloudCoverageDescription cloudCoverage, int columns)
		{
			int lineHeight = IndependentText.MeasureText(graphics, "abcdefghijklmnopqrstuvwxyz", font, textFormat).Height;
			// columns must not be zero, since the integer division would throw.
			Rectangle lineBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width / columns, lineHeight);
			int num = 0;
			if (weatherInformation.Count != 0)
			{
				foreach (WeatherInformation weather in weatherInformation)
				{
					// Parts are joined in a fixed order: "Recent", strength unless Moderate,
					// variant unless None, type, then " in vicinity". Enum names appear as they
					// stand.
					string text = String.Empty;
					if (weather.Recent)
						text += "Recent ";
					if (weather.Strength != WeatherStrength.Moderate)
						text += weather.Strength.ToString() + " ";
					if (weather.Variant != WeatherVariant.None)
						text += weather.Variant.ToString() + " ";
					text += weather.Type.ToString();
					if (weather.Vicinity)
						text += " in vicinity";

					// The colour depends only on the weather item itself, through
					// GetWeatherConditions, not on the options instance.
					Color color = WeatherWarningOptions.GetWeatherConditions(weather) == VfrConditionsType.Bad ? Color.Red : foreColor;

					IndependentText.DrawText(graphics, text, font, lineBounds, textFormat, color);
					num++;
					// Items fill rows left to right. With 3 columns, items 1 to 3 share the first
					// row and item 4 starts the next row at bounds.X.
					if (num == columns)
					{
						lineBounds.Y += lineBounds.Height;
						lineBounds.X = bounds.X;
						num = 0;
					}
					else
						lineBounds.X += lineBounds.Width;
				}
			}
		}
		
		/// <summary>
		/// Draws the information necessary for the WeatherGrid 'Cloud' cell.
		/// </summary>
		public static void DrawCloudCell(DrawingContext context, Rectangle bounds, Font font, TextFormattingInformation textFormat, Color foreColor, ICollection<CloudInformation> cloudLayers, CloudCoverageDescription cloudCoverage, int columns, WeatherWarningOptions options)
		{
			// columns must not be zero, since lineBounds divides by it. When there are no layers,
			// only SkyClear, CAVOK and NoSignificantCloud draw text, in blue; any other coverage
			// draws nothing.
			Graphics graphics = context.Graphics;
			int lineHeight = IndependentText.MeasureText(graphics, "abcdefghijklmnopqrstuvwxyz", font, textFormat).Height;

			// line bounds for non table drawing
			Rectangle lineBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width / columns, lineHeight);

			if (cloudLayers.Count != 0)
			{
				// Need to sort the cloud layers by their bottom values, in case they aren't already
				List<CloudInformation> cloudLayersSorted = new List<CloudInformation>(cloudLayers);
				cloudLayersSorted.Sort((CloudInformation s1, CloudInformation s2) =>
					{
						// Layers go in ascending Bottom order, so the lowest layer comes first.
						return s1.Bottom.CompareTo(s2.Bottom);
					});
				List<TableCell[]> cloudTable = new List<TableCell[]>();
				List<TableCell> currentRow = new List<TableCell>();
				foreach (CloudInformation cloud in cloudLayersSorted)
				{
					Color color = WeatherWarningOptions.IsBadCloud(options, cloud) ? Color.Red : foreColor;
					string text = cloud.ToString();
					// Each cloud adds a text cell and an empty spacer cell of minimum width 12, so
					// n clouds in a row take 2n cells.
					currentRow.Add(new TableCell(text) { ForeColor = color });
					currentRow.Add(new TableCell(string.Empty) { MinWidth = 12 });

					// A row is full when it holds columns clouds. Its trailing spacer is dropped,
					// so with 2 columns the cells [A, sp, B, sp] become [A, sp, B].
					if (currentRow.Count / 2 == columns)
					{
						currentRow.RemoveAt(currentRow.Count - 1);
						cloudTable.Add(currentRow.ToArray());
						currentRow.Clear();
					}
				}
				// A partly filled last row loses its trailing spacer the same way.
				if (currentRow.Count != 0)
				{
					currentRow.RemoveAt(currentRow.Count - 1);
					cloudTable.Add(currentRow.ToArray());
				}

				// draw table
				GraphicsTable table = new GraphicsTable(cloudTable.ToArray(), 2, 2, TableDividerType.None, Color.Black);
				// A transparent border keeps the table's outline from showing.
				table.BorderColor = Color.Transparent;
				Size tableSize = table.Measure(context, font, bounds.Width);
				// The table is drawn at its measured size but clipped to bounds in both width and
				// height.
				table.Draw(context, font, new Rectangle(bounds.X, bounds.Y, Math.Min(tableSize.Width, bounds.Width), Math.Min(tableSize.Height, bounds.Height)));
			}
			else if (cloudCoverage == CloudCoverageDescription.SkyClear)
				IndependentText.DrawText(graphics, "Sky Clear", font, lineBounds, textFormat, Color.Blue);
			else if (cloudCoverage == CloudCoverageDescription.CAVOK)
				IndependentText.DrawText(graphics, "CAVOK", font, lineBounds, textFormat, Color.Blue);
			else if (cloudCoverage == CloudCoverageDescription.NoSignificantCloud)
				IndependentText.DrawText(graphics, "No Significant Cloud", font, lineBounds, textFormat, Color.Blue);
		}
	}
}
