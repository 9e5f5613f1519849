/*
 * A pie chart drawn as a PNG with System.Drawing (dashboard sub-reports of type PieChart,
 * ChartHandler.BuildPieChartImage): one slice per item, with a legend of labels and values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace DorteRen.Web
{
    /// <summary>
    /// Draws pie charts with GDI+. The caller fills Items, then Render draws every slice and a
    /// legend row per item into one bitmap kept on the instance. SaveImage writes that bitmap as a
    /// PNG file, and DisplayImage returns it as PNG bytes. Either one renders with the legend under
    /// the pie when Render has not run yet. A later Render replaces the bitmap. The static GetColor
    /// palette is shared with the bar and line charts.
    /// </summary>
    public class PieChartItem
    {
        public double Value;
        public Color Color;
        public string Label;
        public string ValueText;
        /// <summary>How far the slice is pulled out of the pie, in pixels.</summary>
        public float Offset;

        public PieChartItem(double value, Color color, string label, string valueText, float offset)
        {
            Value = value; Color = color; Label = label; ValueText = valueText; Offset = offset;
        }
    }

    public class PieChart
    {
        /// <summary>
        /// GetColor picks from these ten by the absolute index modulo ten, so index 12 gives
        /// SeaGreen.
        /// </summary>
        private static readonly Color[] s_Colors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod,
            Color.MediumPurple, Color.DarkOrange, Color.CadetBlue, Color.OliveDrab, Color.Orchid, Color.SlateGray };
        private readonly int m_Width, m_Height, m_Left, m_Top;
        private readonly string m_Path;
        private readonly Color m_BackColor;
        private readonly float m_Alpha;
        private Bitmap m_Image;
        public List<PieChartItem> Items = new List<PieChartItem>();

        /// <summary>A chart of the given size whose pie starts at (left, top); path is where SaveImage writes by default.</summary>
        public PieChart(int width, int height, string path, int left, int top, Color backColor, float alpha)
        {
            // Width and height are at least 20 pixels. A negative left or top is kept as given.
            m_Width = Math.Max(width, 20); m_Height = Math.Max(height, 20); m_Path = path;
            m_Left = left; m_Top = top; m_BackColor = backColor; m_Alpha = alpha;
        }

        public static Color GetColor(int index)
        {
            return s_Colors[Math.Abs(index) % s_Colors.Length];
        }

        /// <summary>Draws the pie; with legendRight the legend stands beside the pie, else under it.</summary>
        public void Render(bool legendRight)
        {
            m_Image = new Bitmap(m_Width, m_Height);
            using (Graphics g = Graphics.FromImage(m_Image))
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            {
                g.Clear(m_BackColor);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // A legend under the pie takes 14 pixels per item off the height available to it.
                int legendH = legendRight ? 0 : 14 * Items.Count;
                // The pie is a square fitting both dimensions, less 4 pixels and never under 10.
                // At 300 by 200 with left and top 10 and 3 items, the legend under it gives
                // min(290, 148) - 4 = 144, and the legend beside it gives min(140, 190) - 4 = 136.
                int size = Math.Max(Math.Min((legendRight ? m_Width / 2 : m_Width) - m_Left, m_Height - m_Top - legendH) - 4, 10);
                double total = 0;
                // Negative values count as zero both here and in each sweep.
                foreach (PieChartItem i in Items) total += Math.Max(i.Value, 0);
                // GDI+ angles run clockwise from the positive X axis, so -90 starts the first
                // slice at the top.
                float start = -90;
                for (int n = 0; n < Items.Count; n++)
                {
                    PieChartItem i = Items[n];
                    // Values 1 and 3 sweep 90 and 270 degrees. When the total is zero no slice is
                    // filled, but the legend is still drawn.
                    float sweep = total > 0 ? (float)(360 * Math.Max(i.Value, 0) / total) : 0;
                    double mid = (start + sweep / 2) * Math.PI / 180;
                    // Offset pulls the slice out along the line through the middle of its angle.
                    float dx = (float)(i.Offset * Math.Cos(mid)), dy = (float)(i.Offset * Math.Sin(mid));
                    // Alpha applies only to the slice. The legend swatch below stays opaque.
                    using (var b = new SolidBrush(Color.FromArgb((int)(255 * m_Alpha), i.Color)))
                        if (sweep > 0) g.FillPie(b, m_Left + dx, m_Top + dy, size, size, start, sweep);
                    start += sweep;
                    float lx = legendRight ? m_Left + size + 10 : m_Left, ly = legendRight ? m_Top + 14 * n : m_Top + size + 4 + 14 * n;
                    using (var b = new SolidBrush(i.Color)) g.FillRectangle(b, lx, ly + 2, 10, 10);
                    g.DrawString(i.Label + " (" + i.ValueText + ")", font, Brushes.Black, lx + 13, ly);
                }
            }
        }

        public void SaveImage(string path)
        {
            if (m_Image == null) Render(false);
            // A null or empty path falls back to the path given to the constructor.
            m_Image.Save(string.IsNullOrEmpty(path) ? m_Path : path, ImageFormat.Png);
        }

        /// <summary>The rendered chart as PNG bytes.</summary>
        public byte[] DisplayImage()
        {
            if (m_Image == null) Render(false);
            using (var ms = new MemoryStream())
            {
                m_Image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
