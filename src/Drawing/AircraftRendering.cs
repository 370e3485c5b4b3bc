using System;
using System.Drawing;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Draws the own aircraft: seen from above on the map, from the side on the vertical
	/// profile, and the trajectory points ahead of it. The symbol is the options' SymbolType,
	/// SymbolSizeInches wide, filled with FillColor when SolidFill is set and edged with
	/// OutlineColor.
	/// </summary>
	internal static class AircraftRendering
	{
		#region Colours

		/// <summary>
		/// The colours offered for the symbol's fill and outline, in the order they are cycled
		/// through.
		/// </summary>
		public static readonly Color[] ExampleColors = new Color[]
		{
			Color.FromArgb(255, 255, 0),
			Color.FromArgb(0, 0, 0),
			Color.FromArgb(255, 255, 255),
			Color.FromArgb(255, 0, 0),
			Color.FromArgb(255, 165, 0),
			Color.FromArgb(0, 255, 0),
			Color.FromArgb(0, 255, 255),
			Color.FromArgb(0, 0, 255),
			Color.FromArgb(255, 0, 255),
		};

		#endregion

		#region Shapes

		// Outlines in a unit square centred on the origin, nose up (towards negative y), given
		// for the right-hand side from the nose back to the tail; the left-hand side mirrors it.
		private static readonly PointF[] aeroplanePlan = {
			new PointF(0, -0.5f), new PointF(0.07f, -0.44f), new PointF(0.07f, -0.2f), new PointF(0.5f, -0.16f),
			new PointF(0.5f, -0.04f), new PointF(0.07f, -0.04f), new PointF(0.04f, 0.3f), new PointF(0.2f, 0.34f),
			new PointF(0.2f, 0.44f), new PointF(0.03f, 0.44f), new PointF(0, 0.5f) };
		private static readonly PointF[] gliderPlan = {
			new PointF(0, -0.36f), new PointF(0.04f, -0.3f), new PointF(0.04f, -0.12f), new PointF(0.5f, -0.1f),
			new PointF(0.5f, -0.04f), new PointF(0.04f, -0.02f), new PointF(0.02f, 0.38f), new PointF(0.14f, 0.4f),
			new PointF(0.14f, 0.46f), new PointF(0.02f, 0.46f), new PointF(0, 0.5f) };
		private static readonly PointF[] microlightPlan = {
			new PointF(0, -0.35f), new PointF(0.5f, 0.18f), new PointF(0.44f, 0.24f), new PointF(0.08f, 0.1f),
			new PointF(0.05f, 0.36f), new PointF(0, 0.4f) };
		private static readonly PointF[] airlinerPlan = {
			new PointF(0, -0.5f), new PointF(0.06f, -0.42f), new PointF(0.06f, -0.12f), new PointF(0.5f, 0.12f),
			new PointF(0.5f, 0.2f), new PointF(0.06f, 0.06f), new PointF(0.05f, 0.32f), new PointF(0.2f, 0.42f),
			new PointF(0.2f, 0.47f), new PointF(0.03f, 0.44f), new PointF(0, 0.48f) };
		private static readonly PointF[] fastJetPlan = {
			new PointF(0, -0.5f), new PointF(0.06f, -0.3f), new PointF(0.08f, -0.05f), new PointF(0.45f, 0.3f),
			new PointF(0.45f, 0.38f), new PointF(0.1f, 0.36f), new PointF(0.08f, 0.46f), new PointF(0, 0.46f) };
		private static readonly PointF[] helicopterPlan = {
			new PointF(0, -0.3f), new PointF(0.1f, -0.25f), new PointF(0.12f, -0.05f), new PointF(0.1f, 0.1f),
			new PointF(0.03f, 0.15f), new PointF(0.03f, 0.42f), new PointF(0.1f, 0.42f), new PointF(0.1f, 0.48f),
			new PointF(0, 0.48f) };

		// Side views, nose up as well (the belly on the right), whole outlines.
		private static readonly PointF[] fixedWingProfile = {
			new PointF(0, -0.5f), new PointF(0.06f, -0.4f), new PointF(0.08f, -0.15f), new PointF(0.05f, 0.3f),
			new PointF(0.03f, 0.47f), new PointF(-0.25f, 0.5f), new PointF(-0.25f, 0.42f), new PointF(-0.05f, 0.3f),
			new PointF(-0.08f, -0.15f), new PointF(-0.06f, -0.4f) };
		private static readonly PointF[] helicopterProfile = {
			new PointF(0, -0.32f), new PointF(0.1f, -0.25f), new PointF(0.12f, -0.05f), new PointF(0.06f, 0.1f),
			new PointF(0.02f, 0.45f), new PointF(-0.12f, 0.48f), new PointF(-0.12f, 0.42f), new PointF(-0.03f, 0.38f),
			new PointF(-0.04f, 0.1f), new PointF(-0.12f, -0.05f), new PointF(-0.1f, -0.25f) };
		// The mast from the cabin roof, then the blade seen edge on.
		private static readonly PointF[] helicopterRotorProfile = {
			new PointF(-0.12f, -0.1f), new PointF(-0.2f, -0.1f), new PointF(-0.2f, -0.45f), new PointF(-0.2f, 0.3f) };

		private static PointF[] Mirror(PointF[] half)
		{
			PointF[] whole = new PointF[half.Length * 2];
			for (int i = 0; i < half.Length; i++)
			{
				whole[i] = half[i];
				whole[whole.Length - 1 - i] = new PointF(-half[i].X, half[i].Y);
			}
			return whole;
		}

		private static PointF[] GetPlanShape(AircraftSymbolType type)
		{
			switch (type)
			{
				case AircraftSymbolType.Glider: return Mirror(gliderPlan);
				case AircraftSymbolType.Microlight: return Mirror(microlightPlan);
				case AircraftSymbolType.Airliner: return Mirror(airlinerPlan);
				case AircraftSymbolType.FastJet: return Mirror(fastJetPlan);
				case AircraftSymbolType.Helicopter: return Mirror(helicopterPlan);
				default: return Mirror(aeroplanePlan);
			}
		}

		/// <summary>
		/// Scales a unit shape to size pixels and turns it to the bearing angle (0 up, clockwise)
		/// about centre.
		/// </summary>
		private static PointF[] Place(PointF[] shape, PointF centre, float size, double angle)
		{
			double radians = angle * Math.PI / 180.0;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			PointF[] result = new PointF[shape.Length];
			for (int i = 0; i < shape.Length; i++)
			{
				float x = shape[i].X * size, y = shape[i].Y * size;
				result[i] = new PointF(centre.X + x * cos - y * sin, centre.Y + x * sin + y * cos);
			}
			return result;
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws the aircraft seen from above, centred on centre with its nose towards heading in
		/// screen degrees (0 up), over a shadow offset down and right.
		/// </summary>
		public static void DrawPlanAircraft(DrawingContext context, AircraftDisplayOptions options, PointF centre, float heading)
		{
			float size = options.SymbolSizeInches * ScaledRendering.DotsPerInch;
			PointF shadowCentre = new PointF(centre.X + options.ShadowDetails.X * ScaledRendering.Scale,
				centre.Y + options.ShadowDetails.Y * ScaledRendering.Scale);

			if (options.SymbolType == AircraftSymbolType.Balloon)
			{
				// A balloon looks the same whichever way it drifts: a round envelope.
				float diameter = size * 0.9f;
				context.DrawEllipse(new RectangleF(shadowCentre.X - diameter / 2, shadowCentre.Y - diameter / 2, diameter, diameter),
					new PelroZoSolidBrush(options.ShadowColor), null);
				DrawShape(context, options, size, null, new RectangleF(centre.X - diameter / 2, centre.Y - diameter / 2, diameter, diameter));
				return;
			}

			PointF[] shape = GetPlanShape(options.SymbolType);
			context.DrawPolygon(Place(shape, shadowCentre, size, heading), new PelroZoSolidBrush(options.ShadowColor), null);
			DrawShape(context, options, size, Place(shape, centre, size, heading), RectangleF.Empty);

			if (options.SymbolType == AircraftSymbolType.Helicopter)
			{
				// The rotor disc is outlined only, so the body shows through it.
				float diameter = size * 0.9f;
				PointF hub = Place(new PointF[] { new PointF(0, -0.1f) }, centre, size, heading)[0];
				context.DrawEllipse(new RectangleF(hub.X - diameter / 2, hub.Y - diameter / 2, diameter, diameter),
					null, new PelroZoPen(options.OutlineColor, OutlineWidth(size)));
			}
		}

		/// <summary>
		/// Draws the aircraft seen from the side on the vertical profile, centred on location
		/// with its nose towards angle in screen degrees: 90 is level flight to the right, less
		/// is climbing and more descending.
		/// </summary>
		public static void DrawProfileAircraft(DrawingContext context, AircraftDisplayOptions options, PointF location, float angle)
		{
			float size = options.SymbolSizeInches * ScaledRendering.DotsPerInch;

			switch (options.SymbolType)
			{
				case AircraftSymbolType.Balloon:
					// Envelope above, basket below, whatever the climb.
					float diameter = size * 0.7f;
					RectangleF envelope = new RectangleF(location.X - diameter / 2, location.Y - size / 2, diameter, diameter);
					RectangleF basket = new RectangleF(location.X - size * 0.08f, location.Y + size * 0.32f, size * 0.16f, size * 0.15f);
					PelroZoPen ropes = new PelroZoPen(options.OutlineColor, OutlineWidth(size));
					context.DrawLine(ropes, new PointF(envelope.X + diameter * 0.2f, envelope.Bottom - diameter * 0.1f), new PointF(basket.X, basket.Y));
					context.DrawLine(ropes, new PointF(envelope.Right - diameter * 0.2f, envelope.Bottom - diameter * 0.1f), new PointF(basket.Right, basket.Y));
					DrawShape(context, options, size, null, envelope);
					context.DrawRectangle(basket, new PelroZoSolidBrush(options.OutlineColor), null);
					break;
				case AircraftSymbolType.Helicopter:
					PointF[] rotor = Place(helicopterRotorProfile, location, size, angle);
					PelroZoPen rotorPen = new PelroZoPen(options.OutlineColor, OutlineWidth(size) * 2);
					context.DrawLine(rotorPen, rotor[0], rotor[1]);
					context.DrawLine(rotorPen, rotor[2], rotor[3]);
					DrawShape(context, options, size, Place(helicopterProfile, location, size, angle), RectangleF.Empty);
					break;
				default:
					DrawShape(context, options, size, Place(fixedWingProfile, location, size, angle), RectangleF.Empty);
					break;
			}
		}

		/// <summary>
		/// Draws the line from the aircraft through the points it will reach, with a dot on each.
		/// size is the line's width; the dots are three times as wide.
		/// </summary>
		public static void DrawTrajectoryPoints(DrawingContext context, AircraftDisplayOptions options, PointF aircraftPoint, PointF[] points, float size)
		{
			PointF[] line = new PointF[points.Length + 1];
			line[0] = aircraftPoint;
			Array.Copy(points, 0, line, 1, points.Length);
			context.DrawLines(new PelroZoPen(options.FillColor, size, options.OutlineColor), line);

			float diameter = size * 3;
			PelroZoSolidBrush fill = new PelroZoSolidBrush(options.FillColor);
			PelroZoPen edge = new PelroZoPen(options.OutlineColor, Math.Max(size / 2, 1));
			foreach (PointF point in points)
				context.DrawEllipse(new RectangleF(point.X - diameter / 2, point.Y - diameter / 2, diameter, diameter), fill, edge);
		}

		private static float OutlineWidth(float size)
		{
			return Math.Max(size * 0.03f, 1f);
		}

		/// <summary>
		/// Fills and edges a polygon, or an ellipse when polygon is null: filled with the fill
		/// colour when SolidFill is set, otherwise only a line in the fill colour over a wider one
		/// in the outline colour.
		/// </summary>
		private static void DrawShape(DrawingContext context, AircraftDisplayOptions options, float size, PointF[] polygon, RectangleF ellipse)
		{
			float width = OutlineWidth(size);
			PelroZoBrush brush = options.SolidFill ? new PelroZoSolidBrush(options.FillColor) : null;
			PelroZoPen pen = options.SolidFill
				? new PelroZoPen(options.OutlineColor, width)
				: new PelroZoPen(options.FillColor, width * 2, options.OutlineColor);

			if (polygon != null)
				context.DrawPolygon(polygon, brush, pen);
			else
				context.DrawEllipse(ellipse, brush, pen);
		}

		#endregion
	}
}
