/*
 * Draws a double-headed arrow as a WPF Shape, along an elliptical arc from (X1,Y1) to (X2,Y2).
 * Every registered property is flagged to affect measure and render, so any change makes the
 * framework read DefiningGeometry again, which builds a fresh frozen StreamGeometry through
 * InternalDrawArrowGeometry. That method uses getFractionalPoint to sample points near each end of
 * the arc, which give the direction of each end. It then places two barb points per end from
 * HeadWidth and HeadHeight. CurveValue and GreaterThan180 set the arc's shape, and the drawn arc
 * and the sampled arc must use the same values.
 */
#region

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

#endregion

namespace PlatinumView
{
    /// <summary>
    /// Stroke, fill and thickness come from Shape; this class only supplies the outline.
    /// </summary>
    public sealed class Arrow : Shape
    {
        #region Dependency Properties

        /// <summary>
        /// Offset of each barb back along the curve from its tip. The default is 0, which together
        /// with a HeadHeight of 0 puts every barb on its tip, so no head is visible.
        /// </summary>
        public static readonly DependencyProperty HeadWidthProperty = DependencyProperty.Register("HeadWidth",
                                                                                                  typeof (double),
                                                                                                  typeof (Arrow),
                                                                                                  new FrameworkPropertyMetadata
                                                                                                      (((double) 0),
                                                                                                       FrameworkPropertyMetadataOptions
                                                                                                           .AffectsMeasure |
                                                                                                       FrameworkPropertyMetadataOptions
                                                                                                           .AffectsRender));

        /// <summary>
        /// Offset of each barb across the curve: the two barbs at an end sit HeadHeight on either
        /// side of the end direction, so each head is 2 × HeadHeight wide.
        /// </summary>
        public static readonly DependencyProperty HeadHeightProperty = DependencyProperty.Register("HeadHeight",
                                                                                                   typeof (double),
                                                                                                   typeof (Arrow),
                                                                                                   new FrameworkPropertyMetadata
                                                                                                       (((double) 0),
                                                                                                        FrameworkPropertyMetadataOptions
                                                                                                            .AffectsMeasure |
                                                                                                        FrameworkPropertyMetadataOptions
                                                                                                            .AffectsRender));

        /// <summary>
        /// Start of the arc; the tail head is drawn here and points outward from it.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1",
                                                                                            typeof (double), typeof (Arrow),
                                                                                            new FrameworkPropertyMetadata
                                                                                                (((double) 0),
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .AffectsMeasure |
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .AffectsRender));

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1",
                                                                                            typeof (double), typeof (Arrow),
                                                                                            new FrameworkPropertyMetadata
                                                                                                (((double) 0),
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .AffectsMeasure |
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .AffectsRender));

        /// <summary>
        /// End of the arc, where the main head is drawn. With all four coordinates left at 0, start
        /// and end coincide and the arc has no length.
        /// </summary>
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2",
                                                                                            typeof (double), typeof (Arrow),
                                                                                            new FrameworkPropertyMetadata
                                                                                                (((double) 0),
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .AffectsMeasure |
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .AffectsRender));

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2",
                                                                                            typeof (double), typeof (Arrow),
                                                                                            new FrameworkPropertyMetadata
                                                                                                (((double) 0),
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .AffectsMeasure |
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .AffectsRender));

        /// <summary>
        /// Passed as the large-arc flag: true picks the longer of the two arcs on the ellipse that
        /// join the endpoints, false picks the shorter.
        /// </summary>
        public static readonly DependencyProperty GreaterThan180Property = DependencyProperty.Register(
            "GreaterThan180", typeof (bool), typeof (Arrow), new FrameworkPropertyMetadata
                                                                 (((bool) false),
                                                                  FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                  FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Vertical radius of the arc's ellipse. The horizontal radius is fixed at 100 in both
        /// InternalDrawArrowGeometry and getFractionalPoint.
        /// </summary>
        public static readonly DependencyProperty CurveValueProperty = DependencyProperty.Register("CurveValue",
                                                                                                   typeof (double),
                                                                                                   typeof (Arrow),
                                                                                                   new FrameworkPropertyMetadata
                                                                                                       (((double) 0),
                                                                                                        FrameworkPropertyMetadataOptions
                                                                                                            .AffectsMeasure |
                                                                                                        FrameworkPropertyMetadataOptions
                                                                                                            .AffectsRender));

        #endregion Dependency Properties

        #region Complex Dependency Properties

        /// <summary>
        /// LengthConverter lets XAML give these values with units such as "1in", "2cm" or "12pt",
        /// which it converts to device-independent pixels. CurveValue and GreaterThan180 have no
        /// converter and take plain values.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof (LengthConverter))]
        public double X1
        {
            get { return (double) GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        [System.ComponentModel.TypeConverter(typeof (LengthConverter))]
        public double Y1
        {
            get { return (double) GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        [System.ComponentModel.TypeConverter(typeof (LengthConverter))]
        public double X2
        {
            get { return (double) GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        [System.ComponentModel.TypeConverter(typeof (LengthConverter))]
        public double Y2
        {
            get { return (double) GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        [System.ComponentModel.TypeConverter(typeof (LengthConverter))]
        public double HeadWidth
        {
            get { return (double) GetValue(HeadWidthProperty); }
            set { SetValue(HeadWidthProperty, value); }
        }

        [System.ComponentModel.TypeConverter(typeof (LengthConverter))]
        public double HeadHeight
        {
            get { return (double) GetValue(HeadHeightProperty); }
            set { SetValue(HeadHeightProperty, value); }
        }

        public double CurveValue
        {
            get { return (double) GetValue(CurveValueProperty); }
            set { SetValue(CurveValueProperty, value); }
        }

        public bool GreaterThan180
        {
            get { return (bool) GetValue(GreaterThan180Property); }
            set { SetValue(GreaterThan180Property, value); }
        }

        #endregion Complex Dependency Properties

        #region Generated Geometry Properties

        /// <summary>
        /// The geometry is rebuilt on every read rather than cached. The property metadata triggers
        /// those reads whenever an input changes.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                var geometry = new StreamGeometry();
                {
                    geometry.FillRule = FillRule.EvenOdd;

                    // Disposing the context closes it and commits the figure. Writing must finish
                    // before Freeze, because a frozen geometry can no longer be changed.
                    using (StreamGeometryContext context = geometry.Open())
                    {
                        InternalDrawArrowGeometry(context);
                    }
                    // Freezing makes the geometry read-only, which lets WPF skip change tracking
                    // and use it across threads.
                    geometry.Freeze();
                }

                return geometry;
            }
        }

        /// <summary>
        /// Writes one open figure. It starts at the start point and draws each tail barb as a spoke
        /// out and back. It then follows the arc to the end point and draws end barb 0, the tip,
        /// and end barb 1. Every segment is stroked, so the Stroke brush draws the whole arrow.
        /// </summary>
        private void InternalDrawArrowGeometry(StreamGeometryContext context)
        {
            var start = new Point(X1, Y1);
            var end = new Point(X2, Y2);

            context.BeginFigure(start, true /* is filled */, false /* is closed */);

            // Points at 10% and 90% of the arc's length stand in for the tangent at each end. Each
            // head takes the direction of the chord between the sample and its endpoint, so a
            // strongly curved arc tilts the heads slightly.
            Point tailStart = getFractionalPoint(start, end, 0.1);
            Point tailEnd = getFractionalPoint(start, end, 0.9);

            // theta1 points from tailStart outward through the start; theta2 points from the end
            // back into the curve. Both heads are built in these two rotated frames.
            double theta1 = Math.Atan2((Y1 - tailStart.Y), (X1 - tailStart.X));
            double Sin1 = Math.Sin(theta1);
            double Cos1 = Math.Cos(theta1);

            double theta2 = Math.Atan2((tailEnd.Y - Y2), (tailEnd.X - X2));
            double Sin2 = Math.Sin(theta2);
            double Cos2 = Math.Cos(theta2);

            // The end barbs are the offsets (HeadWidth, ±HeadHeight) rotated by theta2 and added
            // to the end. Example: with tailEnd straight left of an end at (100,50), theta2 = π,
            // so with HeadWidth 10 and HeadHeight 5 the barbs land at (90,45) and (90,55).
            var headPoint0 = new Point(X2 + ((HeadWidth)*Cos2 - HeadHeight*Sin2),
                                       Y2 + ((HeadWidth)*Sin2 + HeadHeight*Cos2));
            var headPoint1 = new Point(X2 + ((HeadWidth)*Cos2 + HeadHeight*Sin2),
                                       Y2 - (HeadHeight*Cos2 - HeadWidth*Sin2));

            // The tail barbs are the same offsets rotated by theta1 but subtracted from the start.
            // This puts them HeadWidth back along the curve, so the tail head also points outward.
            var headTail0 = new Point(X1 - ((HeadWidth)*Cos1 - HeadHeight*Sin1),
                                      Y1 - (HeadWidth*Sin1 + HeadHeight*Cos1));
            var headTail1 = new Point(X1 - ((HeadWidth)*Cos1 + HeadHeight*Sin1),
                                      Y1 + (HeadHeight*Cos1 - HeadWidth*Sin1));

            // Each tail barb is drawn out and back, so the pen is at the start again before the
            // arc begins.
            context.LineTo(headTail0, true, true);
            context.LineTo(start, true, true);
            context.LineTo(headTail1, true, true);
            context.LineTo(start, true, true);
            // These must match the size, rotation, large-arc flag and sweep of the ArcSegment in
            // getFractionalPoint. Otherwise the heads are aimed using a different curve from the
            // one drawn.
            context.ArcTo(end,
                          new Size(100,
                                   CurveValue), 0, GreaterThan180,
                          SweepDirection.Clockwise, true,
                          true);

            // The figure ends on headPoint1 with no line back, so it stays open.
            context.LineTo(headPoint0, true, true);
            context.LineTo(end, true, true);
            context.LineTo(headPoint1, true, true);
        }

        /// <summary>
        /// Builds a throwaway PathGeometry holding one arc identical to the drawn one and asks it
        /// for the point at the given fraction of its length. Fraction 0 gives the start and 1
        /// gives the end; the tangent output is discarded.
        /// </summary>
        private Point getFractionalPoint(Point start, Point end, double fraction)
        {
            //create an arch from the end of the line so we can find the exact point a certain percentage along the curve
            var arch = new ArcSegment(end, new Size(100, CurveValue), 0, GreaterThan180, SweepDirection.Clockwise, true);
            PathSegmentCollection sgmnts = new PathSegmentCollection();
            sgmnts.Add(arch);

            PathFigure pf = new PathFigure();
            pf.Segments = sgmnts;
            pf.StartPoint = start;

            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pf);

            PathGeometry pg = new PathGeometry(pfc);
            Point point;
            Point unused;
            pg.GetPointAtFractionLength(fraction, out point, out unused);
            return point;
        }

        #endregion Generated Geometry Properties
    }
}
