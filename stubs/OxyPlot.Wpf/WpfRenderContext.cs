// Stand-in for OxyPlot.Wpf's render context: draws OxyPlot's lines, polygons and text on a WPF DrawingContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    internal class WpfRenderContext : RenderContextBase
    {
        private readonly DrawingContext _dc;
        private readonly double _pixelsPerDip;
        private int _clipCount;

        public WpfRenderContext(DrawingContext dc, double pixelsPerDip)
        {
            _dc = dc;
            _pixelsPerDip = pixelsPerDip;
        }

        public override int ClipCount => _clipCount;

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            var pen = CreatePen(stroke, thickness, dashArray, lineJoin);
            if (pen != null && points.Count > 1)
                _dc.DrawGeometry(null, pen, CreateGeometry(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            var pen = CreatePen(stroke, thickness, dashArray, lineJoin);
            var brush = fill.IsVisible() ? CreateBrush(fill) : null;
            if ((pen != null || brush != null) && points.Count > 1)
                _dc.DrawGeometry(brush, pen, CreateGeometry(points, true));
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible())
                return;
            var formatted = Format(text, fill, fontFamily, fontSize, fontWeight);
            if (maxSize.HasValue)
            {
                formatted.MaxTextWidth = Math.Max(1, maxSize.Value.Width);
                formatted.MaxTextHeight = Math.Max(1, maxSize.Value.Height);
            }
            double dx = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;
            _dc.PushTransform(new TranslateTransform(p.X, p.Y));
            _dc.PushTransform(new RotateTransform(rotation));
            _dc.DrawText(formatted, new Point(dx, dy));
            _dc.Pop();
            _dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            var formatted = Format(text, OxyColors.Black, fontFamily, fontSize, fontWeight);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override void PushClip(OxyRect clippingRectangle)
        {
            _dc.PushClip(new RectangleGeometry(new Rect(clippingRectangle.Left, clippingRectangle.Top, clippingRectangle.Width, clippingRectangle.Height)));
            _clipCount++;
        }

        public override void PopClip()
        {
            _dc.Pop();
            _clipCount--;
        }

        private FormattedText Format(string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight)
        {
            var weight = FontWeight.FromOpenTypeWeight((int)Math.Max(1, Math.Min(999, fontWeight)));
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, weight, FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                fontSize > 0 ? fontSize : 12, CreateBrush(fill), _pixelsPerDip);
        }

        private static Brush CreateBrush(OxyColor color)
        {
            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }

        private static Pen CreatePen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0)
                return null;
            var pen = new Pen(CreateBrush(stroke), thickness)
            {
                LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter
            };
            if (dashArray != null && dashArray.Length > 0)
                pen.DashStyle = new DashStyle(dashArray, 0);
            pen.Freeze();
            return pen;
        }

        private static StreamGeometry CreateGeometry(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                context.PolyLineTo(points.Skip(1).Select(p => new Point(p.X, p.Y)).ToList(), true, true);
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
