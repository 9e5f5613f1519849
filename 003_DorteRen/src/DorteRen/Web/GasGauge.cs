/*
 * Draws a speedometer-style gauge for a percentage and caches it as a PNG in the site's images
 * folder. Draw builds a file name from every input and calls DrawImage only when no file with that
 * name exists, so the same gauge is rendered once. DrawImage paints on a fixed 256x256 canvas in
 * this order: a background picture, a dark track arc, five coloured arc segments whose gradient
 * end colours come from EndPointColor and the three thresholds, and the needle turned by
 * RotateImage. It then adds an optional caption, and ResizeImage scales the result. Both methods
 * map images/ paths through HttpContext.Current, so they work only during a web request.
 */
using System;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace DorteRen.Web
{
    public class GasGauge
    {
        /// <summary>
        /// Default thresholds are 20, 60 and 80, with alpha 240.
        /// </summary>
        public GasGauge()
        {
            CriticalPercent = 20;
            WarningPercent = 60;
            SafePercent = 80;
            AlphaChannel = 240;
        }

        public GasGauge(int criticalPercent, int warningPercent, int safePercent)
        {
            CriticalPercent = criticalPercent;
            WarningPercent = warningPercent;
            SafePercent = safePercent;
            AlphaChannel = 240;
        }

        /// <summary>
        /// Alpha used for the track and segment colours; Color.FromArgb throws if it is outside
        /// 0-255.
        /// </summary>
        public int AlphaChannel { get; set; }
        public int CriticalPercent { get; set; }
        public int WarningPercent { get; set; }
        public int SafePercent { get; set; }

        /// <summary>
        /// Only DrawImage sets this, and only to true, so once set it stays set for later draws on
        /// the same instance even if the thresholds change.
        /// </summary>
        private bool reverseColors = false;

        /// <summary>
        /// All arc and gradient coordinates in DrawImage assume this 256x256 canvas, with arcs
        /// inside the square from 40 to 216.
        /// </summary>
        private int workingWidth = 256;
        private int workingHeight = 256;

        public Bitmap DrawImage(int imageWidth, int imageHeight, int percent, string description)
        {
            // When SafePercent is below CriticalPercent, the scale runs from green to red instead
            // of from red to green.
            if (SafePercent < CriticalPercent)
                reverseColors = true;

            Color transparentColor = Color.Transparent;
            Rectangle gaugeRect = new Rectangle(0, 0, workingWidth, workingHeight);
            Bitmap gaugeImage = new Bitmap(workingWidth, workingHeight);
            Graphics g = Graphics.FromImage(gaugeImage);
            Pen transparentPen = new Pen(Color.Transparent);
            g.DrawRectangle(transparentPen, gaugeRect);
            transparentPen.Dispose();

            // The background is drawn at its own pixel size from the top-left corner, without
            // scaling.
            Bitmap backgroundImage = new Bitmap(HttpContext.Current.Server.MapPath("images/Background.png"));
            g.DrawImage(backgroundImage, new Rectangle(0, 0, backgroundImage.Width, backgroundImage.Height));
            backgroundImage.Dispose();

            Pen backgroundArc = new Pen(Color.FromArgb(AlphaChannel, 0, 0, 0), 18);
            // GDI+ measures angles clockwise from three o'clock. The track starts at -241° and
            // sweeps 302°, one degree past each end of the 300° covered by the segments, so it
            // shows as a border around them.
            g.DrawArc(backgroundArc, 40, 40, 176, 176, -241, 302);
            backgroundArc.Dispose();

            Color startPoint = reverseColors ? Color.FromArgb(AlphaChannel, 0, 255, 0) : Color.FromArgb(AlphaChannel, 255, 0, 0);
            // Segment ends sit at 20, 40, 60 and 80 percent. Each segment's gradient starts at the
            // previous end colour, so the colours run on without a jump.
            Color endPoint = EndPointColor(20);

            LinearGradientBrush gaugeBrush1 = new LinearGradientBrush(new Point(90, 210), new Point(40, 120), startPoint, endPoint);
            Pen gaugeSegment1 = new Pen(gaugeBrush1, 16);
            g.DrawArc(gaugeSegment1, 40, 40, 176, 176, -240, 61);
            gaugeSegment1.Dispose();
            gaugeBrush1.Dispose();

            startPoint = endPoint;
            endPoint = EndPointColor(40);
            LinearGradientBrush gaugeBrush2 = new LinearGradientBrush(new Point(40, 140), new Point(90, 50), startPoint, endPoint);
            Pen gaugeSegment2 = new Pen(gaugeBrush2, 16);
            g.DrawArc(gaugeSegment2, 40, 40, 176, 176, -180, 61);
            gaugeSegment2.Dispose();
            gaugeBrush2.Dispose();

            startPoint = endPoint;
            endPoint = EndPointColor(60);
            LinearGradientBrush gaugeBrush3 = new LinearGradientBrush(new Point(78, 58), new Point(180, 56), startPoint, endPoint);
            Pen gaugeSegment3 = new Pen(gaugeBrush3, 16);
            g.DrawArc(gaugeSegment3, 40, 40, 176, 176, -120, 61);
            gaugeSegment3.Dispose();
            gaugeBrush3.Dispose();

            startPoint = endPoint;
            endPoint = EndPointColor(80);
            LinearGradientBrush gaugeBrush4 = new LinearGradientBrush(new Point(164, 48), new Point(218, 136), startPoint, endPoint);
            Pen gaugeSegment4 = new Pen(gaugeBrush4, 16);
            g.DrawArc(gaugeSegment4, 40, 40, 176, 176, -60, 61);
            gaugeSegment4.Dispose();
            gaugeBrush4.Dispose();

            startPoint = endPoint;
            endPoint = reverseColors ? Color.FromArgb(AlphaChannel, 255, 0, 0) : Color.FromArgb(AlphaChannel, 0, 255, 0);
            LinearGradientBrush gaugeBrush5 = new LinearGradientBrush(new Point(216, 120), new Point(168, 210), startPoint, endPoint);
            Pen gaugeSegment5 = new Pen(gaugeBrush5, 16);
            // The five segments cover -240° to 60° in 60° steps, drawn 61° wide except the last,
            // so neighbours overlap by a degree.
            g.DrawArc(gaugeSegment5, 40, 40, 176, 176, 0, 60);
            gaugeSegment5.Dispose();
            gaugeBrush5.Dispose();

            Bitmap needleImage = new Bitmap(HttpContext.Current.Server.MapPath("images/Needle.png"));
            if (percent > 0)
            {
                // The angle maps 0-100 percent onto the 300° arc: 50% turns 150° and 100% turns
                // 300°. A value above 100 turns past the end, and 0 or less leaves the needle
                // unrotated.
                float needleAngle = (percent * 300f) / 100;
                Bitmap rotatedNeedle = RotateImage(needleImage, needleAngle);
                needleImage.Dispose();
                needleImage = rotatedNeedle;
            }
            g.DrawImage(needleImage, new Rectangle(0, 0, needleImage.Width, needleImage.Height));
            needleImage.Dispose();

            // Draw always passes "", so only direct callers of DrawImage get a caption, centred at
            // (128, 190) on the canvas.
            if (description.Length > 0)
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                SolidBrush textBrush = new SolidBrush(Color.Black);
                Font textFont = new Font("Arial", 11);
                g.DrawString(description, textFont, textBrush, (128.0F), 190.0F, format);
                textFont.Dispose();
                textBrush.Dispose();
                format.Dispose();
            }

            Bitmap fullImage = gaugeImage;
            // Only the width is compared, so a requested width of 256 returns the full 256x256
            // image whatever height was asked for.
            if (workingWidth != imageWidth)
                gaugeImage = ResizeImage(gaugeImage, imageWidth, imageHeight);

            g.Dispose();
            // The full-size canvas is released only when a resized copy replaced it.
            if (gaugeImage != fullImage)
                fullImage.Dispose();
            return gaugeImage;
        }

        /// <summary>
        /// The cache name encodes every input: a 128x128 gauge at 35% with thresholds 20/40/80 and
        /// alpha 240 is "zz128x128_35_20_40_80_240.png". It returns the relative URL "images/…png",
        /// which resolves against the page's folder.
        /// </summary>
        public string Draw(int imageWidth, int imageHeight, int percent)
        {
            string uniqueID = string.Format("zz{0}x{1}_{2}_{3}_{4}_{5}_{6}", imageWidth, imageHeight, percent, CriticalPercent, WarningPercent, SafePercent, AlphaChannel);
            string imagePath = "";

            string requestPath = "images/";
            imagePath = HttpContext.Current.Server.MapPath(requestPath);
            imagePath = Path.Combine(imagePath, uniqueID + ".png");
            if (!File.Exists(imagePath))
            {
                Bitmap image = DrawImage(imageWidth, imageHeight, percent, "");
                image.Save(imagePath);
                image.Dispose();
            }

            return string.Format("{0}{1}{2}", requestPath, uniqueID, ".png");
        }

        /// <summary>
        /// In normal order, a value up to Critical gives red scaled by value/Critical, up to
        /// Warning gives yellow scaled by value/Warning, up to Safe gives yellow darkened by
        /// 128*value/Safe, and above Safe gives green scaled by value/100. Each branch divides by
        /// the threshold it just passed, so components stay in 0-255. With 20/40/80: 20 gives
        /// (255,0,0), 40 gives (255,255,0), 60 gives (159,159,0) and 80 gives (127,127,0).
        /// </summary>
        private Color EndPointColor(int endPointPercent)
        {
            Color endPoint = new Color();

            if (reverseColors)
            {
                // In reversed order the same ramps run with the roles swapped: Safe is checked
                // first and gives green, and values above Critical give red scaled by value/100.
                if (endPointPercent <= SafePercent)
                {
                    float colorPercent = (float)endPointPercent / (float)SafePercent;
                    endPoint = Color.FromArgb(AlphaChannel, 0, (int)(255 * colorPercent), 0);
                }
                else if (endPointPercent <= WarningPercent)
                {
                    float colorPercent = (float)endPointPercent / (float)WarningPercent;
                    endPoint = Color.FromArgb(AlphaChannel, (int)(255 * colorPercent), (int)(255 * colorPercent), 0);
                }
                else if (endPointPercent <= CriticalPercent)
                {
                    float colorPercent = (float)endPointPercent / (float)CriticalPercent;
                    endPoint = Color.FromArgb(AlphaChannel, (int)(255 - 128 * colorPercent), (int)(255 - 128 * colorPercent), 0);
                }
                else
                {
                    float colorPercent = (float)endPointPercent / 100;
                    endPoint = Color.FromArgb(AlphaChannel, (int)(255 * colorPercent), 0, 0);
                }
            }
            else
            {
                if (endPointPercent <= CriticalPercent)
                {
                    float colorPercent = (float)endPointPercent / (float)CriticalPercent;
                    endPoint = Color.FromArgb(AlphaChannel, (int)(255 * colorPercent), 0, 0);
                }
                else if (endPointPercent <= WarningPercent)
                {
                    float colorPercent = (float)endPointPercent / (float)WarningPercent;
                    endPoint = Color.FromArgb(AlphaChannel, (int)(255 * colorPercent), (int)(255 * colorPercent), 0);
                }
                else if (endPointPercent <= SafePercent)
                {
                    float colorPercent = (float)endPointPercent / (float)SafePercent;
                    endPoint = Color.FromArgb(AlphaChannel, (int)(255 - 128 * colorPercent), (int)(255 - 128 * colorPercent), 0);
                }
                else
                {
                    float colorPercent = (float)endPointPercent / 100;
                    endPoint = Color.FromArgb(AlphaChannel, 0, (int)(255 * colorPercent), 0);
                }
            }

            return endPoint;
        }

        /// <summary>
        /// Rotates about the image centre by the angle in degrees, clockwise. The output keeps the
        /// source size, so the rotated corners are clipped.
        /// </summary>
        private Bitmap RotateImage(Bitmap b, float angle)
        {
            Bitmap returnBitmap = new Bitmap(b.Width, b.Height);
            Graphics g = Graphics.FromImage(returnBitmap);
            g.TranslateTransform(((float)b.Width / 2), ((float)b.Height / 2));
            g.RotateTransform(angle);
            g.TranslateTransform(-(float)b.Width / 2, -(float)b.Height / 2);
            g.DrawImage(b, new Point(0, 0));
            g.Dispose();

            return returnBitmap;
        }

        /// <summary>
        /// Keeps the aspect ratio by using the smaller scale factor. Resizing 256x256 to 128x100
        /// gives factors 0.5 and 0.390625, so the result is 100x100. A size that scales to 0 pixels
        /// makes new Bitmap throw.
        /// </summary>
        private Bitmap ResizeImage(Bitmap imgToResize, int width, int height)
        {
            //Get the image current width  
            int sourceWidth = imgToResize.Width;
            //Get the image current height  
            int sourceHeight = imgToResize.Height;
            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;
            //Calulate  width with new desired size  
            nPercentW = ((float)width / (float)sourceWidth);
            //Calculate height with new desired size  
            nPercentH = ((float)height / (float)sourceHeight);
            if (nPercentH < nPercentW)
                nPercent = nPercentH;
            else
                nPercent = nPercentW;
            //New Width  
            int newWidth = (int)(sourceWidth * nPercent);
            //New Height  
            int newHeight = (int)(sourceHeight * nPercent);
            Bitmap b = new Bitmap(newWidth, newHeight);

            Graphics g = Graphics.FromImage((System.Drawing.Image)b);
            // Interpolation methods
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            g.DrawImage(imgToResize, 0, 0, newWidth, newHeight);
            g.Dispose();

            return b;
        }
    }
}
