/*
 * A line chart drawn with System.Drawing (ChartHandler.BuildLineChart): one line per segment through its
 * (X, Y) points, scaled to the range of all points, with a legend of the segments' descriptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DorteRen.Web
{
    /// <summary>
    /// Draws line charts with GDI+. The caller fills LineSegments with DataPoints, and Draw maps
    /// each point into a box left above a legend strip. The box's range comes from every point of
    /// every segment together, so all lines share one scale. Each segment is drawn as a polyline in
    /// its own ForeColor and gets a legend row of a swatch and its Description. GetColor offers the
    /// same ten-colour palette the pie and bar charts use.
    /// </summary>
    public class DataPoint
    {
        public double X;
        public double Y;
    }

    public class LineSegment
    {
        public string Description = "";
        public Color ForeColor = Color.Black;
        public List<DataPoint> DataPoints = new List<DataPoint>();
    }

    public class LineChart
    {
        public int Width = 300;
        public int Height = 200;
        public List<LineSegment> LineSegments = new List<LineSegment>();

        /// <summary>
        /// Wraps every ten indexes, so the colours repeat after the tenth segment.
        /// </summary>
        public Color GetColor(int index)
        {
            return PieChart.GetColor(index);
        }

        /// <summary>Draws the lines; showPoints marks each point, textColor draws axes and legend.</summary>
        public Bitmap Draw(bool showPoints, Color textColor, Color backColor, Color borderColor)
        {
            var bmp = new Bitmap(Math.Max(Width, 40), Math.Max(Height, 40));
            using (Graphics g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            using (var text = new SolidBrush(textColor))
            using (var axis = new Pen(textColor))
            {
                g.Clear(backColor);
                if (borderColor.A > 0)
                    using (var p = new Pen(borderColor)) g.DrawRectangle(p, 0, 0, bmp.Width - 1, bmp.Height - 1);
                // minY starts at 0, not at the smallest Y, so the vertical scale always reaches
                // zero: Y values from 5 to 15 are drawn from 0 to 15.
                double minX = double.MaxValue, maxX = double.MinValue, minY = 0, maxY = double.MinValue;
                foreach (LineSegment s in LineSegments)
                    foreach (DataPoint d in s.DataPoints)
                    {
                        minX = Math.Min(minX, d.X); maxX = Math.Max(maxX, d.X);
                        minY = Math.Min(minY, d.Y); maxY = Math.Max(maxY, d.Y);
                    }
                // Reserves 14 pixels of legend per segment plus a 4-pixel margin below the plot:
                // at Height 200 with 3 segments, bottom is 200 - 42 - 4 = 154.
                int left = 4, top = 4, bottom = bmp.Height - 14 * Math.Max(LineSegments.Count, 1) - 4, right = bmp.Width - 4;
                g.DrawLine(axis, left, bottom, right, bottom);
                g.DrawLine(axis, left, top, left, bottom);
                // maxY is still MinValue only when no segment has a point, so only the axes are
                // drawn and no legend is drawn.
                if (maxY == double.MinValue) return bmp;
                // A zero scale (all X equal, or all Y equal and at most zero) puts the points on
                // the left axis or the bottom line rather than dividing by zero. With X from 0 to
                // 10 and Width 300, sx is 292 / 10 = 29.2 pixels per unit.
                double sx = maxX > minX ? (right - left) / (maxX - minX) : 0, sy = maxY > minY ? (bottom - top) / (maxY - minY) : 0;
                for (int n = 0; n < LineSegments.Count; n++)
                {
                    LineSegment s = LineSegments[n];
                    var pts = new List<PointF>();
                    foreach (DataPoint d in s.DataPoints)
                        pts.Add(new PointF((float)(left + (d.X - minX) * sx), (float)(bottom - (d.Y - minY) * sy)));
                    using (var pen = new Pen(s.ForeColor, 2))
                    {
                        // DrawLines needs two or more points, so a one-point segment shows only
                        // when showPoints is set.
                        if (pts.Count > 1) g.DrawLines(pen, pts.ToArray());
                        if (showPoints) foreach (PointF p in pts) g.DrawEllipse(pen, p.X - 2, p.Y - 2, 4, 4);
                    }
                    // Legend row n starts 14n pixels under the plot; its text sits 2 pixels above
                    // the swatch so both are centred on the same line.
                    using (var b = new SolidBrush(s.ForeColor)) g.FillRectangle(b, left, bottom + 6 + 14 * n, 10, 10);
                    g.DrawString(s.Description, font, text, left + 13, bottom + 4 + 14 * n);
                }
            }
            return bmp;
        }
    }
}
