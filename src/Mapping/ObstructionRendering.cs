 /*
  * Draws aviation obstruction symbols onto a projected map and registers a hit-test rectangle and
  * optional label for each one. RenderObstructionOnMap is the entry point: it sends the three
  * power-line mast types to RenderPowerLineOnMap, which draws a straight line to the connected
  * obstruction plus a small chevron or dot. Every other type gets a pixel height from the map
  * scale and its height in feet, and a width from its type. RenderObstructionSymbolSmallScale then
  * draws a type-specific glyph inside a rectangle standing on the base point, followed by optional
  * red lighting barbs. The chimney and turbine drawers take an ObstructionLightingParameters value
  * by ref so they can move the barbs before they are drawn, which is why barbs are painted only
  * after the glyph.
  */
 using System;
 using System.Collections.Generic;
 using Garvelix.Mapping;
 using Garvelix.PelroZo.Drawing;
 using System.Drawing;
 using Garvelix.PelroZo.Mapping;
 using Garvelix.Aviation;
 
 namespace Garvelix.PelroZo.Mapping
 {
     /// <summary>
     /// Utility class for all obstruction rendering - includes power lines, wind turbines, masts and towers.
     /// </summary>
     class ObstructionRendering
     {
         private static Bitmap chimneyBodyBitmap;
         
         /// <summary>
         /// Picks a base size in millimetres from the scale band, adjusts it by type, converts it
         /// to pixels with ScaledRendering.MMPrecise, then lets the private overload enlarge it for
         /// tall obstructions. For example, scale 300000 falls in the 250000 band, giving 7 mm, and
         /// a turbine makes that 7.7 mm.
         /// </summary>
         public static int GetObstructionHeight(ObstructionType type, double mapScale, int heightInFeet)
         {
             float basicHeightMM;
 
             // The bands are checked from the largest scale denominator down, so a smaller-scale
             // map gets a smaller symbol: 750000 or more gives 4 mm and anything under 50000 gives
             // 10 mm.
             if (mapScale >= 750000)
                 basicHeightMM = 4.0f;
             else if (mapScale >= 500000)
                 basicHeightMM = 5.0f;
             else if (mapScale >= 350000)
                 basicHeightMM = 6.0f;
             else if (mapScale >= 250000)
                 basicHeightMM = 7.0f;
             else if (mapScale >= 100000)
                 basicHeightMM = 8.0f;
             else if (mapScale >= 50000)
                 basicHeightMM = 9.0f;
             else
                 basicHeightMM = 10.0f;
             
             // Turbines are drawn 10% taller and tall buildings 20% shorter than the band size;
             // every other type keeps it.
             if (type == ObstructionType.Turbine)
                 basicHeightMM *= 1.1f;
 
             else if (type == ObstructionType.TallBuilding)
                 basicHeightMM *= .8f;
             
             return GetObstructionHeight(ScaledRendering.MMPrecise(basicHeightMM), heightInFeet);
         }
         /// <summary>
         /// Heights up to 500 ft all share the base pixel size. Above that, the size grows in
         /// proportion to the height, so a 20 px base at 1000 ft becomes 40 px. The result is
         /// truncated to a whole pixel.
         /// </summary>
         private static int GetObstructionHeight(float basicHeightPixels, int heightInFeet)
         {
             if (heightInFeet > 500)
                 return (int)(basicHeightPixels * heightInFeet / 500);
             else
                 return (int)basicHeightPixels;
         }
 
         /// <summary>
         /// Renders one obstruction entity: it draws the symbol, stores the hit-test result on
         /// e.Result, draws a sagging link to any ConnectedTo obstruction, and adds a label when
         /// CreateEntityLabel returns one.
         /// </summary>
         public static void RenderObstructionOnMap(RenderEntityEventArgs e, Obstruction obstruction, PositionGeometry geometry, float scale, EntityLabellingOptions labellingOptions)
         {
             // Power-line mast and cable-point types take the separate power-line path. The return
             // there skips the generic symbol, link and label code below.
             if (obstruction.Type == ObstructionType.MastPowerlinesAttached ||
                 obstruction.Type == ObstructionType.MastPowerlinesFreestanding ||
                 obstruction.Type == ObstructionType.PowerNetworkCablePoint)
             {
                  RenderPowerLineOnMap(e, obstruction, geometry, scale, labellingOptions);
                  return;
             }
             
             // The rounded projected position is the bottom centre of the symbol, which grows
             // upward from it.
             Point location = e.Projection.WorldToLocalPlatform(geometry.Position).Round();
             
             // Width depends on the height that was already computed, so these two calls must stay
             // in this order.
             int heightPixels = GetObstructionHeight(obstruction.Type, e.Projection.Scale, obstruction.Height);
             int widthPixels = (int)GetObstructionWidth(obstruction.Type, heightPixels);
             
             // Pixels per mile is passed through so that grouped obstructions can draw a one-mile
             // bar behind the symbol.
             RenderObstructionSymbolSmallScale(e.Context, obstruction , location, widthPixels, heightPixels, (float)e.Projection.PixelsPerMile); 
 
             // The rectangle is horizontally centred on the location and rises heightPixels above
             // it, the same area that RenderObstructionSymbolSmallScale draws into.
             Rectangle hitTestBounds = new Rectangle(location.X - widthPixels / 2, location.Y - heightPixels, widthPixels, heightPixels);
             e.Result = EntityRenderResult.CreateHitTestRectangle(e.Entity, hitTestBounds);
 
             // Render access link
             if (obstruction.ConnectedTo != null)
             {
                 // The link starts on the symbol's centre line, 30% down from its top, which is
                 // 70% of the way up.
                 PointF startPoint = new PointF(location.X, hitTestBounds.Y + (float)hitTestBounds.Height * .3f);
                 int otherTowerHeight = GetObstructionHeight(obstruction.ConnectedTo.Type, e.Projection.Scale, obstruction.ConnectedTo.Height);
                 // Only the connected obstruction's height is looked up here. Its symbol is not
                 // drawn by this call.
                 PointF linkEnd = e.Projection.WorldToLocalPlatform(obstruction.ConnectedTo.Position);
                 
                 // Raising the end by 70% of the other symbol's height attaches the link at the
                 // same relative point on the other symbol as at this one.
                 linkEnd.Y -= otherTowerHeight * .7f;
                 
                 // The dot thickness is half of the projection's EighthMile value, held to at
                 // least 1 and at most 1 mm. For example, an EighthMile of 6 gives 3, unless 1 mm
                 // is fewer pixels than that.
                 float dotThickness = Math.Min(Math.Max(e.Projection.EighthMile / 2f, 1), ScaledRendering.MM(1));
 
                 // Passing a null pen makes DrawObstructionLink use a 1-pixel pen in
                 // ObstructionColor for the base line.
                 DrawObstructionLink(e.Context, startPoint, linkEnd, heightPixels, otherTowerHeight, dotThickness, null);
             }
 
             PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(obstruction, labellingOptions, e.Projection.Scale,
                 e.Context.Printing);
                 
             if (label != null)
             {
                 // The label is placed against the hit-test rectangle, so it sits next to the
                 // whole symbol rather than its base point.
                 e.LabelContext.AddPointLabel(hitTestBounds, label, false);
             }
         }
 
         /// <summary>
         /// Builds two control points at 25% and 75% along the straight start-to-finish line. It
         /// pushes each one down by half the matching end's height, since screen Y grows downward,
         /// so the link sags between the two symbols. It then draws a solid line and, when
         /// dotThickness is positive, a dotted overlay over the same four points.
         /// </summary>
         private static void DrawObstructionLink(DrawingContext context, PointF startPoint, PointF finishPoint, float startHeight, float finishHeight, float dotThickness, PelroZoPen linkPen)
         {
             // GetAngleBetween and GetCirclePoint share the same angle convention, so stepping
             // distance * .25 along that angle lands on the straight line between the ends.
             float angle = PolygonUtilities.GetAngleBetween(startPoint, finishPoint);
             float distance = PolygonUtilities.CalculateDistance(startPoint, finishPoint);
 
             PointF control1 = PolygonUtilities.GetCirclePoint(startPoint, distance * .25, angle);
             PointF control2 = PolygonUtilities.GetCirclePoint(startPoint, distance * .75, angle);
             
             // Each control point sags by half of the height at its own end, so a link between
             // unequal symbols dips unevenly.
             control1.Y += (startHeight / 2);
             control2.Y += (finishHeight / 2);
 
             Color color = ChartRenderer.Current.ObstructionColor;
 
             if (linkPen == null)
                 linkPen = new PelroZoPen(color, 1);
 
             // The solid base line is drawn first so that the dotted pass lies on top of it.
             DrawObstructionLink(context, startPoint, control1, control2, finishPoint, linkPen);
 
             if (dotThickness > 0)
             {
                 // The dotted overlay uses ObstructionLinkColor and replaces any pen the caller
                 // passed in.
                 linkPen = new PelroZoPen(ChartRenderer.Current.ObstructionLinkColor, dotThickness);
                 linkPen.DashStyle = PelroZoDashStyle.DotSpace;
                 DrawObstructionLink(context, startPoint, control1, control2, finishPoint, linkPen);
             }
         }
 
         /// <summary>
         /// Draws three straight segments through the four points with DrawLines, not a Bézier
         /// curve.
         /// </summary>
         private static void DrawObstructionLink(DrawingContext context, PointF startPoint, PointF controlPoint1, PointF controlPoint2, PointF finishPoint, PelroZoPen pen)
         {
             context.DrawLines(pen, new PointF[] {startPoint, controlPoint1, controlPoint2, finishPoint});
         }
 
         /// <summary>
         /// Draws a mast or cable point as part of a power-line chain. It draws a line to
         /// ConnectedTo when there is one, then either a chevron pylon or a small filled dot,
         /// stores the hit rectangle, and labels only at larger scales.
         /// </summary>
         private static void RenderPowerLineOnMap(RenderEntityEventArgs e, Obstruction obstruction, PositionGeometry geometry, 
             float scale, EntityLabellingOptions labellingOptions)
         {
             // Dark red with alpha 192 of 255. The same colour is used for the line, the pylon or
             // dot, and the label text.
             Color linkColor = ColorUtility.FromArgb(192, 160, 0, 0);
             Point location = e.Projection.WorldToLocalPlatform(obstruction.Position).Round();
             
             // NaN marks 'no connected obstruction'. The pylon test below checks the angle for
             // NaN, and any comparison with a NaN distance is false.
             float angleToNextTower = float.NaN;
             float distanceBetweenTowers = float.NaN;
 
 			if (obstruction.ConnectedTo != null)
 			{
 				PointF linkEnd = e.Projection.WorldToLocalPlatform(obstruction.ConnectedTo.Position);
 
 				angleToNextTower = PolygonUtilities.GetAngleBetween(location, linkEnd);
 				distanceBetweenTowers = PolygonUtilities.CalculateDistance(location, linkEnd);
 				
 				// The line is 0.33 mm wide but never thinner than one pixel.
 				float width = Math.Max(ScaledRendering.MMPrecise(.33f), 1);
 				
 				PelroZoPen linkPen = new PelroZoPen(linkColor, width);
 				e.Context.DrawLine(linkPen, location, linkEnd);
 			}
 
             RectangleF hitTestBounds;
 
             // A pylon is drawn only at 1:500000 or larger, only when a link exists, and only when
             // the two ends are at least 2 mm apart on screen. Otherwise the neighbouring pylons
             // would crowd together, so a dot is drawn instead.
             if (e.Projection.Scale <= 500000 && !float.IsNaN(angleToNextTower) &&
                 distanceBetweenTowers >= ScaledRendering.MM(2))
             {
                 // The returned pylon size in pixels becomes the half-width of a square hit area
                 // centred on the mast.
                 float size = DrawPowerLinePylon(e.Context, location, linkColor, angleToNextTower, e.Projection.Scale);
                 
                 hitTestBounds = new RectangleF(location.X - size, location.Y - size, size * 2, size * 2); 
             
                 // The end pylon is oriented with this tower's link angle, since it has no
                 // outgoing link of its own.
                 if (obstruction.ConnectedTo.ConnectedTo == null)
                 {
                     // Always draw the last pylon in a chain explicitly, as it will otherwise never
                     // receive the 'linkStart' treatment above
                     DrawPowerLinePylon(e.Context, e.Projection.WorldToLocalPlatform(obstruction.ConnectedTo.Position),
                         linkColor, angleToNextTower, e.Projection.Scale);
                 }
                 
             }
             else
             {
                 // The dot has a 0.3 mm radius. The same rectangle serves as both the ellipse
                 // bounds and the hit-test area.
                 float blobSize = ScaledRendering.MMPrecise(.3f);
                 hitTestBounds = new RectangleF(location.X - blobSize, location.Y - blobSize, blobSize * 2, blobSize * 2); 
                 e.Context.DrawEllipse(hitTestBounds, new PelroZoSolidBrush(linkColor), null);
             }
             
             e.Result = EntityRenderResult.CreateHitTestRectangle(e.Entity, hitTestBounds);
 
             // Power-line labels appear only at 1:250000 or larger, which is a finer threshold
             // than the one for pylons.
             if (e.Projection.Scale <= 250000)
             {
                 PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(obstruction, labellingOptions, e.Projection.Scale,
                     e.Context.Printing);
                      
                 if (label != null)
                 {
                     // The label is recoloured after creation to match the line colour.
                     label.ForeColor = linkColor;
                     // Rounded because AddPointLabel is given an integer rectangle here, while the
                     // hit bounds are float.
                     e.LabelContext.AddPointLabel(hitTestBounds.Round(), label, false);
                 }
             }
         }
 
         /// <summary>
         /// Draws a V-shaped chevron whose point is at the mast. Its two arms, each size pixels
         /// long, open 20° on either side of the perpendicular to the line. Returns size in pixels.
         /// </summary>
         private static float DrawPowerLinePylon(DrawingContext context, PointF point, Color color, float connectionAngle, double mapScale)
         {
             float size;
             // Callers only reach this at 500000 or less, so the 1 mm size applies only at exactly
             // 500000. All larger scales get 1.5 mm.
             if (mapScale >= 500000)
                 size = 1f;
             else
                 size = 1.5f;
                 
             size = ScaledRendering.MMPrecise(size);
             
             // The bearing is normalised and then folded into 0–180, so a line running either way
             // gives the same chevron. For example, 250° becomes 70°.
             connectionAngle = (float) BearingUtilities.Normalize(connectionAngle);
             if (connectionAngle > 180)
                 connectionAngle -= 180;
             
             float lineWidth = Math.Max(ScaledRendering.MMPrecise(.25f), 1);
             
             PelroZoPen legPen = new PelroZoPen(color, lineWidth);
 
 			// The arms sit at the perpendicular plus and minus 20°, forming a 40° V with its apex
 			// at p2.
 			PointF p1 = PolygonUtilities.GetCirclePoint(point, size, connectionAngle + 90 + 20);
 			PointF p2 = point;
			PointF p3 = PolygonUtilities.GetCirclePoint(point, size, connectionAngle + 90 - 20);
 
 			context.DrawLines(legPen, new PointF[] { p1, p2, p3 });
 
 			return size;
         }
         
         /// <summary>
         /// Draws a standalone obstruction glyph in a given rectangle. Multiple mode draws two
         /// glyphs shifted apart. Single mode draws one glyph with a filled dot at its base.
         /// </summary>
         public static void RenderIcaoObstruction(DrawingContext graphics, RectangleF bounds, Color color, bool multiple)
         {
             if (multiple)
             {
                 // Draw left
                 int widthDelta = (int)(bounds.Width * .3f);
                 // RectangleF is a value type, so moving bounds here does not change the caller's
                 // rectangle.
                 bounds.X -= widthDelta ;
                 DrawGenericObstruction(graphics, bounds, color);
                 
                 // Draw right
                 bounds.X += widthDelta * 2;
                 // After the left shift and a double right shift, the second glyph sits widthDelta
                 // to the right of the original position. The pair is symmetric about it.
                 DrawGenericObstruction(graphics, bounds, color);
             }
             else
             {
                 DrawGenericObstruction(graphics, bounds, color);
 
                 float bottomCircleSize = ScaledRendering.MMPrecise(.25f);
                 // The dot has a 0.25 mm radius and is centred on the bottom midpoint of the
                 // glyph.
                 graphics.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2 - bottomCircleSize, bounds.Bottom - bottomCircleSize, bottomCircleSize * 2, bottomCircleSize * 2), new PelroZoSolidBrush(color), null);
             }
         }
 
         /// <summary>
         /// Draws the symbol in a rectangle whose bottom centre is basePoint. It draws a one-mile
         /// bar for grouped obstructions first, then the type glyph, then red lighting barbs from
         /// the lighting parameters, which the glyph drawer may have changed.
         /// </summary>
         public static void RenderObstructionSymbolSmallScale(DrawingContext context, Obstruction obstruction, PointF basePoint, float pixelWidth, float pixelHeight, float pixelsPerMile)
         {
             RectangleF bounds = new RectangleF(basePoint.X - pixelWidth / 2, basePoint.Y - pixelHeight, pixelWidth, pixelHeight);
             
             // The bar is drawn only for grouped obstructions whose symbol is narrower than 0.8
             // mile. It is drawn first so the glyph covers it, and spans half a mile each side of
             // the base.
             if (obstruction.Count > 1 && pixelWidth < pixelsPerMile * .8)
             {
                 // Draw multiple-point line behind obstruction
                 float width = pixelWidth * .05f;
                 PelroZoPen pen = new PelroZoPen(ChartRenderer.Current.ObstructionMultipleColor, width);
                 
                 context.DrawLine(pen, new PointF(basePoint.X - pixelsPerMile / 2, basePoint.Y), new PointF(basePoint.X + pixelsPerMile / 2, basePoint.Y));
             }
 
             Color color = ChartRenderer.Current.ObstructionColor;
             
 
             // Barbs are at least 1.5 mm long and at least one pixel thick, so they stay visible
             // on tiny symbols.
             float barbSize = Math.Max(pixelWidth * .4f, ScaledRendering.MM(1.5f));
             float barbWidth = Math.Max(pixelWidth * .05f, 1);
         
             // These defaults give four barbs spread over 72° around angle 0, radiating from the
             // symbol's top centre between 20% and 100% of the barb size. DrawChimney and
             // DrawWindTurbine overwrite some of these fields.
             ObstructionLightingParameters lighting = new ObstructionLightingParameters
             {
                 BarbCount = 4,
                 Spread = 72,
                 Origin = new PointF(basePoint.X, basePoint.Y - pixelHeight),
                 RadiusStart = barbSize * .2f,
                 RadiusFinish = barbSize
             };
             
             switch (obstruction.Type)
             {
                 case ObstructionType.Turbine:
                     // The position's hash code seeds the rotor angle, so a turbine at a given
                     // position keeps the same blade pose every time it is drawn in the same run.
                     DrawWindTurbine(context, new RectangleF(basePoint.X - pixelWidth / 2, basePoint.Y - pixelHeight, pixelWidth, pixelHeight), color, obstruction.Position.GetHashCode(), ref lighting);
                     break;
                 case ObstructionType.Chimney:
                 case ObstructionType.Stack:
                     DrawChimney(context, bounds, color, ref lighting);
                     break;
                 // Towers, spires and steeples share the chimney glyph with chimneys and stacks.
                 case ObstructionType.Tower:
                 case ObstructionType.SpirePinnacle:
                 case ObstructionType.Steeple:
                     DrawChimney(context, bounds, color, ref lighting);
                     break;
 
                 case ObstructionType.Antenna:
                     DrawAntenna(context, bounds, color);
                     break;
                 case ObstructionType.TallBuilding:
                     DrawBuilding(context, bounds, color);
                     break;
                 case ObstructionType.ProtectedTransmissionPylon:
                     DrawHighTensionPylon(context, bounds, color);
                     break;
                 default:
                     DrawGenericObstruction(context, bounds, color);
                     break;
             }
 
             // Barbs are drawn only for the Lit state.
             if (obstruction.Lit == ObstructionLit.Lit)
             {
                 PelroZoPen redPen = new PelroZoPen(ColorUtility.Red, barbWidth);
 
                 for (int i = 0; i < lighting.BarbCount; i++)
                 {
                     // Barbs are spread evenly from Angle − Spread/2 to Angle + Spread/2, with
                     // both ends included. With the defaults, 4 barbs over 72° around 0 fall at
                     // −36, −12, 12 and 36.
                     float angle = lighting.Angle - lighting.Spread / 2 + ((float)i / (float)(lighting.BarbCount - 1)) * lighting.Spread;
 
                     context.DrawLine(redPen,
                             PolygonUtilities.GetCirclePoint(lighting.Origin, lighting.RadiusStart, angle),
                             PolygonUtilities.GetCirclePoint(lighting.Origin, lighting.RadiusFinish, angle));
                 }
             }
         }
 
         /// <summary>
         /// Below 8 px wide, draws a caret over the middle half of the width. Otherwise it draws a
         /// tapered shaft in the left half, moves the barb origin to the shaft's top centre, and
         /// fills a block on the right at the bottom. For a 12×40 rectangle, the shaft is 6 px wide
         /// and the block is 6×8, because max(6, 0.2×40) is 8.
         /// </summary>
         private static void DrawChimney(DrawingContext context, RectangleF bounds, Color color, ref ObstructionLightingParameters lighting)
         {
            bool minimumSizeMet = bounds.Width >= 8;
             
             if (!minimumSizeMet)
             {
                 float shaftPercentage = .5f;
                 float shaftWidth = bounds.Width * shaftPercentage;
 
                 DrawGenericObstruction(context, new RectangleF(bounds.X + bounds.Width / 2 - shaftWidth / 2, bounds.Y,
                     shaftWidth, bounds.Height), color);
                     
                 return;
             }
             
             float widthPercentage = .5f;
            float heightPercentage = .2f;
             
             float width = bounds.Width * widthPercentage;
            float height = Math.Max(width, bounds.Height * heightPercentage);
            
             RectangleF shaftBounds = new RectangleF(bounds.X, bounds.Y, width, bounds.Height);
             DrawDetailedSolidShaft(context, shaftBounds, .25f, color);
 
             // The barbs are re-centred on the narrower shaft instead of the full rectangle's
             // centre.
             lighting.Origin = new PointF(bounds.X + width / 2, bounds.Y);
 
             PelroZoSolidBrush brush = new PelroZoSolidBrush(color);
 
             context.DrawRectangle(new RectangleF(bounds.X + width, bounds.Bottom - height, bounds.Width - width, height),
                 brush, null);
         }
 
         /// <summary>
         /// Draws a pylon whose shaft takes the middle 40% of the width and tapers to 30% at the
         /// top. The shaft is latticed from 10 px wide and a plain outline below that. Two
         /// cross-arms reach out to the full width.
         /// </summary>
         private static void DrawHighTensionPylon(DrawingContext context, RectangleF bounds, Color color)
         {
             bool minimumSizeMet = bounds.Width >= 10;
 
             float percentage = .4f;
             float width = bounds.Width * percentage;
 
             RectangleF inner = new RectangleF(bounds.X + bounds.Width / 2 - width / 2, bounds.Y, width, bounds.Height);
 
             if (minimumSizeMet)
                DrawDetailedLatticedSlopingShaft(context, inner, .3f, color);
             else
                 DrawSimpleSolidShaft(context, inner, .3f, color); 
 
             float thickness = Math.Max(bounds.Width * .05f, 1);
             PelroZoPen pen = new PelroZoPen(color, thickness) { RoundJoins = false };
 
            // Each arm leaves the shaft edge at 15% down, runs out to the outer edge at 30% down,
            // and comes back to the shaft edge at 30%. This forms a triangle on each side.
            float bottomY = bounds.Y + bounds.Height * .15f;
            float topY = bounds.Y + bounds.Height * .3f;
            // GetSlopingXWidth gives the tapered shaft's width at each y, so the arm ends meet the
            // sloping shaft edges exactly.
            float bottomWidth = GetSlopingXWidth(inner, .3f, bottomY);
            float topWidth = GetSlopingXWidth(inner, .3f, topY);
 
             context.DrawLines(pen, new PointF[] { new PointF(bounds.X + bounds.Width / 2 - bottomWidth / 2, bottomY), new PointF(bounds.X, topY), new PointF(bounds.X + bounds.Width / 2 - topWidth / 2, topY) });
             context.DrawLines(pen, new PointF[] { new PointF(bounds.X + bounds.Width / 2 + bottomWidth / 2, bottomY), new PointF(bounds.Right, topY), new PointF(bounds.X + bounds.Width / 2 + topWidth / 2, topY) });
         }
         
         /// <summary>
         /// Below 8 px wide, draws a plain caret. Otherwise it draws an outlined facade under a
         /// roof band, floor lines, a filled roof strip and a filled right-hand strip. All sizes
         /// come from the width: for a 12 px width, the roof band is 3 px and floors are 4 px
         /// apart.
         /// </summary>
         private static void DrawBuilding(DrawingContext context, RectangleF bounds, Color color)
         {
             bool minimumSizeMet = bounds.Width >= 8;
 
             if (!minimumSizeMet)
             {
                 DrawGenericObstruction(context, bounds, color);
             }
             else
             {
                 // draw building facade
                 int height = (int)(bounds.Width * .25f);
                 RectangleF facade = new RectangleF(bounds.X, bounds.Y + height, bounds.Width, bounds.Height - height);
 
                 float thickness = Math.Max(bounds.Width * .05f, 1);
                 PelroZoPen pen = new PelroZoPen(color, thickness) { RoundJoins = false };
                 context.DrawRectangle(facade, null, pen);
                 
                 // Draw floors
                 int floorHeight = (int)(bounds.Width * .4f);
                 // Floors are drawn from the facade bottom upward, one every floorHeight, and stop
                 // once they reach the facade top. The bottom line itself comes from the outline.
                 int floorY = (int)facade.Bottom - floorHeight;
                 while (floorY > facade.Y)
                 {
                     context.DrawLine(pen, new PointF(facade.X, floorY), new PointF(facade.Right, floorY));
                     floorY -= floorHeight;
                 }
 
                 // Draw roof
                 PelroZoSolidBrush brush = new PelroZoSolidBrush(color);
 
                 // The filled roof strip is inset by the band height on both sides, so it is
                 // narrower than the facade.
                 context.DrawRectangle(new RectangleF(bounds.X + height, bounds.Y, bounds.Width - height * 2, height),
                     brush, null);
 
                 // A filled strip of band-height width down the facade's right edge.
                 context.DrawRectangle(new RectangleF(facade.Right - height, facade.Y, height, facade.Height),
                     brush, null);
             }
         }
 
         /// <summary>
         /// Below 12 px wide, draws a caret. Otherwise it draws a latticed mast of at most 1.4 mm
         /// width, with two guy lines from the bottom corners to the mast sides 10% below the top.
         /// </summary>
         private static void DrawAntenna(DrawingContext context, RectangleF bounds, Color color)
         {
             bool minimumSizeMet = bounds.Width >= 12;
 
             if (!minimumSizeMet)
             {
                 float shaftPercentage = .33f;
                 // In this narrow branch the caret width is a third of the height, not of the
                 // width.
                 float shaftWidth = bounds.Height * shaftPercentage;
 
                 DrawGenericObstruction(context, new RectangleF(bounds.X + bounds.Width / 2 - shaftWidth / 2, bounds.Y,
                     shaftWidth, bounds.Height), color);
             }
             else
             {
                 // The mast width is a third of the rectangle's width, capped at 1.4 mm.
                 float shaftPercentage = Math.Min(bounds.Width * .33f, ScaledRendering.MM(1.4f));
                 float shaftWidth = shaftPercentage;
                 RectangleF shaftRectangle = new RectangleF(bounds.X + bounds.Width / 2 - shaftWidth / 2, bounds.Y,
                     shaftWidth, bounds.Height);
                 
                 DrawDetailedLatticedShaft(context, shaftRectangle, color);
                 
                 float thickness = Math.Max(bounds.Width * .05f, 1);
                 PelroZoPen pen = new PelroZoPen(color, thickness);
 
                 context.DrawLine(pen, new PointF(bounds.X, bounds.Bottom),
                     new PointF(shaftRectangle.X, bounds.Y + bounds.Height * .1f));
 
                 context.DrawLine(pen, new PointF(bounds.Right, bounds.Bottom),
                     new PointF(shaftRectangle.Right, bounds.Y + bounds.Height * .1f));
 
             }
         }
 
         /// <summary>
         /// Uses mod to pick a rotor angle. It then draws a tower of 15% width, a hub, and three
         /// blades 120° apart: filled triangles from 10 px wide, plain lines below that. It also
         /// points the lighting barbs at the blade tips through the ref parameter.
         /// </summary>
         private static void DrawWindTurbine(DrawingContext context, RectangleF bounds, Color color, float mod, ref ObstructionLightingParameters lighting)
         {
             bool minimumSizeMet = bounds.Width >= 10;
 
             float mastWidth = bounds.Width * .05f;
             // The tower is shortened by half the width plus two mast widths, which leaves room
             // above it for the hub and the upper blades.
             float height = bounds.Height - bounds.Width / 2 - mastWidth * 2;
             float width = bounds.Width * .15f;
 
             if (minimumSizeMet)
                 DrawDetailedSolidShaft(context, new RectangleF(bounds.X + bounds.Width / 2 - width / 2, bounds.Bottom - height, width, height), .25f, color);
             else
                 DrawSimpleSolidShaft(context, new RectangleF(bounds.X + bounds.Width / 2 - width / 2, bounds.Bottom - height, width, height), .25f, color);
 
             // The hub sits two mast widths above the tower top. Blades start two mast widths out
             // from the hub.
             PointF hub = new PointF(bounds.X + bounds.Width / 2, bounds.Bottom - height - mastWidth * 2);
             
             if (minimumSizeMet)
                 context.DrawEllipse(new RectangleF(hub.X - mastWidth, hub.Y - mastWidth, mastWidth * 2, mastWidth * 2), new PelroZoSolidBrush(color), null);
 
             lighting.Origin = hub;
 
             float turbineLength = bounds.Width / 2 - mastWidth;
             float turbineWidth = bounds.Width * .1f;
 
             // The angle is reduced to 0–120, since three blades repeat every 120°. Values between
             // 40 and 80 are then pushed out to 40 or 80: 50 becomes 40, and 70 becomes 80. For
             // example, a mod of −250 gives 10.
             float angleMod = Math.Abs(mod) % 120;
 
             if (angleMod > 40 && angleMod < 60)
                 angleMod = 40;
             else if (angleMod >= 60 && angleMod < 80)
                 angleMod = 80;
 
 
             lighting.BarbCount = 3;
             // Three barbs over 40° are centred 60° back from the first blade angle. They reach
             // from 40% to 110% of the blade length past the hub gap.
             lighting.Angle = (int)angleMod - 60;
             lighting.Spread = 40;
             lighting.RadiusStart = mastWidth * 2 + turbineLength * .4f;
             lighting.RadiusFinish = mastWidth * 2 + turbineLength * 1.1f;            
             float[] angles = new float[] { angleMod, angleMod + 120, angleMod + 240 };
             
             foreach (float angle in angles)
             {
                 PointF base1 = PolygonUtilities.GetCirclePoint(hub, mastWidth * 2, angle);
                 PointF base2 = PolygonUtilities.GetCirclePoint(hub, mastWidth * 2 + turbineLength, angle);
 
                 if (minimumSizeMet)
                 {
                     // Each blade is a triangle with its base across base1, turbineWidth wide, and
                     // its tip at base2.
                     PointF[] points = new PointF[]
                                           {
                                               PolygonUtilities.GetCirclePoint(base1, turbineWidth / 2, angle - 90),
                                               base2,
                                               PolygonUtilities.GetCirclePoint(base1, turbineWidth / 2, angle + 90)
                                           };
 
                     context.DrawPolygon(points, new PelroZoSolidBrush(color), null);
                 }
                 else
                 {
                     context.DrawLine(new PelroZoPen(color, turbineWidth), base1, base2);
                 }
             }
         }
         
         /// <summary>
         /// Draws the default obstruction caret: a five-point polyline from bottom-left, through
         /// points at 30% and 70% across on the half-height line, to a top-centre apex and down to
         /// bottom-right. The line width is 15% of the rectangle width, held between 1 and 3 px.
         /// </summary>
         public static void DrawGenericObstruction(DrawingContext graphics, RectangleF bounds, Color color)
         {
             float lineWidth = Math.Min(Math.Max(bounds.Width * .15f, 1), 3);
                  
             PelroZoPen pen = new PelroZoPen(color, lineWidth) { RoundJoins = false };
 
             graphics.DrawLines(pen, new PointF[]
                 {
                     new PointF(bounds.X, bounds.Bottom),
                     new PointF(bounds.X +bounds.Width * .3f, bounds.Y + bounds.Height * .5f),
                     new PointF(bounds.X + bounds.Width / 2, bounds.Top),
                     new PointF(bounds.X +bounds.Width * .7f, bounds.Y + bounds.Height * .5f),
                     new PointF(bounds.Right, bounds.Bottom)
                 });
         }
 
         /// <summary>
         /// Draws a tapered tower as one polyline. First comes a pointed outline (bottom-left,
         /// top-left, a peak 15% of the width above the top, top-right, bottom-right). Then a
         /// zigzag runs up and back down on alternating sides, forming cross-bracing. There are
         /// ceil(h/w)+1 rows: for example, w=4 and h=10 give 4 rows and 13 points.
         /// </summary>
         public static void DrawDetailedLatticedSlopingShaft(DrawingContext context, RectangleF bounds, float topWidthMultiplier, Color color)
         {
             float topWidth = bounds.Width * topWidthMultiplier;
 
             int lattices = (int) (Math.Ceiling(bounds.Height / bounds.Width));
             lattices++;
 
             // Each row fills one slot counting forward from index 5 and one counting back from
             // the end. The upward pass and the mirrored downward pass therefore meet at the top
             // row, and each pass uses the opposite side.
             PointF[] points = new PointF[5 + lattices * 2];
 
             points[0] = new PointF(bounds.X, bounds.Bottom);
             points[1] = new PointF(bounds.X + bounds.Width / 2 - topWidth / 2, bounds.Y);
             points[2] = new PointF(bounds.X + bounds.Width / 2, bounds.Y - bounds.Width * .15f);
             points[3] = new PointF(bounds.X + bounds.Width / 2 + topWidth / 2, bounds.Y);
             points[4] = new PointF(bounds.Right, bounds.Bottom);
             
             // The row count is at least 2 for any positive height, so dividing by rows − 1 places
             // the first row at the bottom and the last at the top.
             float latticeHeight = bounds.Height / (lattices - 1);
             
             for (int i = 0; i < lattices; i++)
             {
                 float y = bounds.Bottom - i * latticeHeight;
                 float lx = GetSlopingXWidth(bounds, topWidthMultiplier, y);
                 
                 points[5 + i] = new PointF(i % 2 == 0 ? bounds.X + bounds.Width / 2 - lx / 2 : bounds.X + bounds.Width / 2 + lx / 2, y);
                 points[points.Length - 1 - i] = new PointF(i % 2 != 0 ? bounds.X + bounds.Width / 2 - lx / 2 : bounds.X + bounds.Width / 2 + lx / 2, y);
             }
 
             float thickness = Math.Max(Math.Min(bounds.Width, bounds.Height) * .06f, 1);
             context.DrawLines(new PelroZoPen(color, thickness) {RoundJoins = false}, points);
         }
 
         /// <summary>
         /// Interpolates the tapered width linearly, from topWidthMultiplier × width at the top to
         /// the full width at the bottom. With a width of 10, a multiplier of .3 and y halfway
         /// down, it returns (.5×.7 + .3)×10 = 6.5.
         /// </summary>
         private static float GetSlopingXWidth(RectangleF bounds, float topWidthMultiplier, float y)
         {
             float multiplier = (y - bounds.Y) / bounds.Height;
             multiplier = multiplier * (1 - topWidthMultiplier) + topWidthMultiplier;
             multiplier *= bounds.Width;
 
             return multiplier;
         }
 
         /// <summary>
         /// Works like the sloping version but with straight sides. It draws the rectangle outline,
         /// then zigzags top to bottom and back between the left and right edges as one polyline.
         /// The row count is ceil(h/w)+1.
         /// </summary>
         public static void DrawDetailedLatticedShaft(DrawingContext context, RectangleF bounds, Color color)
         {
             int lattices = (int) (Math.Ceiling(bounds.Height / bounds.Width));
             lattices++;
 
             PointF[] points = new PointF[4 + lattices * 2];
             
             points[0] = new PointF(bounds.X, bounds.Y);
             points[1] = new PointF(bounds.Right, bounds.Y);
             points[2] = new PointF(bounds.Right, bounds.Bottom);
             points[3] = new PointF(bounds.X, bounds.Bottom);
 
             float latticeHeight = bounds.Height / (lattices - 1);
             
             for (int i = 0; i < lattices; i++)
             {
                 float y = bounds.Y + i * latticeHeight;
                 points[4 + i] = new PointF(i % 2 == 0 ? bounds.X : bounds.Right, y);
                 points[points.Length - 1 - i] = new PointF(i % 2 != 0 ? bounds.X : bounds.Right, y);
             }
 
             float thickness = Math.Max(Math.Min(bounds.Width, bounds.Height) * .06f, 1);
             context.DrawLines(new PelroZoPen(color, thickness) { RoundJoins = false }, points);
         }
 
         /// <summary>
         /// Draws the trapezoid outline, then fills its right half from the centre line to the
         /// right edge, giving a half-shaded shaft.
         /// </summary>
         public static void DrawDetailedSolidShaft(DrawingContext context, RectangleF bounds, float topWidthMultiplier, Color color)
         {
             DrawSimpleSolidShaft(context, bounds, topWidthMultiplier, color);
             
             float topWidth = bounds.Width * topWidthMultiplier;
             PointF[] points =
                 new PointF[]
                     {
                         new PointF(bounds.X + bounds.Width / 2, bounds.Y), new PointF(bounds.X + bounds.Width / 2 + topWidth / 2, bounds.Y),
                         new PointF(bounds.Right, bounds.Bottom), new PointF(bounds.X + bounds.Width / 2, bounds.Bottom)
                     };
 
             context.DrawPolygon(points, new PelroZoSolidBrush(color), null);
         }
 
         /// <summary>
         /// Draws only the outline of a trapezoid, full width at the bottom and topWidthMultiplier
         /// of the width at the top. The pen is 5% of the smaller side, with a minimum of 1 px.
         /// </summary>
         public static void DrawSimpleSolidShaft(DrawingContext context, RectangleF bounds, float topWidthMultiplier, Color color)
         {
             float topWidth = bounds.Width * topWidthMultiplier;
 
             PointF[] points =
                 new PointF[]
                     {
                         new PointF(bounds.X + bounds.Width / 2 - topWidth / 2, bounds.Y),
                         new PointF(bounds.X + bounds.Width / 2 + topWidth / 2, bounds.Y), new PointF(bounds.Right, bounds.Bottom),
                         new PointF(bounds.X, bounds.Bottom)
                     };
 
             float thickness = Math.Max(Math.Min(bounds.Width, bounds.Height) * .05f, 1);
             context.DrawPolygon(points, null, new PelroZoPen(color, thickness) { RoundJoins = false });
         }
 
         /// <summary>
         /// Derives the symbol width as a per-type fraction of the pixel height, never below 3 px.
         /// A 40 px turbine is 24 px wide, and a 6 px generic obstruction gets the 3 px floor
         /// instead of 1.8.
         /// </summary>
         public static float GetObstructionWidth(ObstructionType type, float heightInPixels)
         {
             switch (type)
             {
                 case ObstructionType.Turbine:
                     return Math.Max(heightInPixels * .6f, 3);
 
                 case ObstructionType.Chimney:
                 case ObstructionType.Stack:
                     return Math.Max(heightInPixels * .33f, 3);
 
                 case ObstructionType.Tower:
                 case ObstructionType.SpirePinnacle:
                 case ObstructionType.Steeple:
                     return Math.Max(heightInPixels * .33f, 3);
 
                 case ObstructionType.Antenna:
                     return Math.Max(heightInPixels * .4f, 3);
 
                 case ObstructionType.TallBuilding:
                     return Math.Max(heightInPixels * .25f, 3);
 
                 case ObstructionType.ProtectedTransmissionPylon:
                     return Math.Max(heightInPixels * .62f, 3);
 
                 default:
                     return Math.Max(heightInPixels * .3f, 3);
             }
         }
 
         /// <summary>
         /// A value type holding where and how the lighting barbs are drawn. It is passed by ref so
         /// that glyph drawers can change the copy owned by RenderObstructionSymbolSmallScale.
         /// </summary>
         private struct ObstructionLightingParameters
         {
             public PointF Origin;
             /// <summary>
             /// Centre direction of the barb fan. It stays 0 unless DrawWindTurbine sets it.
             /// </summary>
             public float Angle;
             public float Spread;
             public float RadiusStart;
             public float RadiusFinish;
             public int BarbCount;
         }
     }
 }
