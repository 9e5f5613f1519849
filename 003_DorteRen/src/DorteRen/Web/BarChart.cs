/*
 * A bar chart drawn as a PNG with System.Drawing: one bar per name/value pair, the value over each bar and
 * the name under it (dashboard sub-reports of type BarChart, ChartHandler.BuildBarChart).
 */
using System;
using System.Collections;
using System.Drawing;

namespace DorteRen.Web
{
    public class BarChart
    {
        public int Width = 300;
        public int Height = 200;
        /// <summary>How opaque the bars are (0 transparent .. 1 solid).</summary>
        public float SurfaceAlphaTransparency = 1.0f;

        /// <summary>Draws the chart: one bar per value, its name under it and, with showValues, the value over it.</summary>
        public Bitmap Draw(ArrayList names, ArrayList values, bool showValues, Color textColor, Color backColor, Color borderColor)
        {
            var bmp = new Bitmap(Math.Max(Width, 20), Math.Max(Height, 20));
            using (Graphics g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            using (var text = new SolidBrush(textColor))
            {
                g.Clear(backColor);
                if (borderColor.A > 0)
                    using (var p = new Pen(borderColor)) g.DrawRectangle(p, 0, 0, bmp.Width - 1, bmp.Height - 1);
                int n = Math.Min(names.Count, values.Count);
                if (n == 0) return bmp;
                decimal max = 0;
                foreach (object v in values) max = Math.Max(max, Convert.ToDecimal(v));
                if (max <= 0) max = 1;
                int top = 14, bottom = bmp.Height - 16, slot = bmp.Width / n;
                g.DrawLine(Pens.Gray, 0, bottom, bmp.Width, bottom);
                for (int i = 0; i < n; i++)
                {
                    decimal v = Convert.ToDecimal(values[i]);
                    int h = (int)((bottom - top) * (v / max));
                    var rect = new Rectangle(i * slot + slot / 6, bottom - h, Math.Max(slot * 2 / 3, 1), h);
                    using (var b = new SolidBrush(Color.FromArgb((int)(255 * SurfaceAlphaTransparency), PieChart.GetColor(i))))
                        g.FillRectangle(b, rect);
                    g.DrawRectangle(Pens.DimGray, rect);
                    if (showValues)
                        g.DrawString(v.ToString(), font, text, rect.X, rect.Y - 13);
                    g.DrawString(names[i].ToString(), font, text, new RectangleF(i * slot, bottom + 1, slot, 15));
                }
            }
            return bmp;
        }

        /// <summary>Draws the chart and saves it as a PNG file.</summary>
        public void DrawBarGraph(string path, ArrayList names, ArrayList values, bool showValues, Color textColor, Color backColor, Color borderColor)
        {
            using (Bitmap bmp = Draw(names, values, showValues, textColor, backColor, borderColor))
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
        }
    }
}
