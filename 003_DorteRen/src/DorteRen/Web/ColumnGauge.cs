/*
 * Draws a horizontal cylinder gauge for one percentage on a fixed 256×80 canvas: a blue cylinder
 * body, a coloured fill running from the left end up to the percent, and a centred label. The
 * result is then scaled to the requested width. EndPointColor maps a percent to a colour band set
 * by CriticalPercent, WarningPercent and SafePercent. DrawImage sets reverseColors from those
 * thresholds before any colour is computed. Draw renders the plain percent label and saves the PNG
 * under the application's images folder, returning its relative path.
 */
using System;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace DorteRen.Web
{
	/// <summary>
	/// Summary description for ColumnGauge.
	/// </summary>
	public class ColumnGauge 
	{

		public ColumnGauge() {
			// Thresholds rise from critical to safe, so low percents are shaded red and high ones
			// green.
			CriticalPercent = 20;
			WarningPercent = 60;
			SafePercent = 80;
			AlphaChannel = 0xFF;
		}

		public ColumnGauge(int criticalPercent, int warningPercent, int safePercent) {
			CriticalPercent = criticalPercent;
			WarningPercent = warningPercent;
			SafePercent = safePercent;
			AlphaChannel = 0xFF;
		}

		/// <summary>
		/// Alpha for the fill colours of the percent bar; 0xFF is opaque.
		/// </summary>
		public int AlphaChannel { get; set; }
		public int CriticalPercent { get; set; }
		public int WarningPercent { get; set; }
		public int SafePercent { get; set; }

		/// <summary>
		/// True when SafePercent is below CriticalPercent; EndPointColor then runs its bands from
		/// green up to red instead.
		/// </summary>
		private bool reverseColors = false;

		/// <summary>
		/// The gauge is drawn at this size and only resized at the end.
		/// </summary>
		int workingWidth = 256;
		int workingHeight = 80;

		// desc is text description "text"
		public Bitmap DrawImage(int imageWidth, int imageHeight, int percent, string description) {

            reverseColors = SafePercent < CriticalPercent;

			Color basecolor = Color.Transparent;
			// Ellipses of 40×60 at x 10 and 206 form the ends, and the 196-wide body spans x 30 to
			// 226; everything is inset 10 pixels vertically.
			Rectangle rctWorking = new Rectangle(0, 0, workingWidth, workingHeight);
			Rectangle rctLeftEllipse = new Rectangle(10, 10, 40, workingHeight - 20);
			Rectangle rctRightEllipse = new Rectangle(workingWidth  - 50, 10, 40, workingHeight - 20);
			Rectangle rctSquare = new Rectangle(30, 10, workingWidth - 60, workingHeight - 20);

			Bitmap bmpImage = new Bitmap(workingWidth, workingHeight);
			Graphics grpImage = Graphics.FromImage(bmpImage);

			Pen p = new Pen(Color.Transparent);
			grpImage.DrawRectangle(p, rctWorking);

			Pen pBorder = new Pen(Color.Black);
			grpImage.DrawEllipse(pBorder, rctLeftEllipse);
			grpImage.DrawEllipse(pBorder, rctRightEllipse);
			grpImage.DrawLine(pBorder, new Point(30, 10), new Point(workingWidth - 30, 10));
			grpImage.DrawLine(pBorder, new Point(30, workingHeight - 10), new Point(workingWidth - 30, workingHeight - 10));
			
			//For working on the background stuff... easier with a big picture
			Color cTT0 = System.Drawing.Color.FromArgb(18, 155, 220);
			Color cTT1 = System.Drawing.Color.FromArgb(40, 99, 176);
			LinearGradientBrush bduotone = new LinearGradientBrush(rctWorking, cTT0, cTT1, 90.0F);
			grpImage.FillEllipse(bduotone, rctLeftEllipse);
			grpImage.FillEllipse(bduotone, rctRightEllipse);
			grpImage.FillRectangle(bduotone, rctSquare);

			//Scale out to the pixel height... and other stuff, fun..
			int scaler = 3000/workingWidth;
			int scaler3 = (100 - scaler*2) / 3;
			int scaler2 = (workingWidth - 60) / 3;  //DPD-01003 added workingWidth to make graphic size independent

			// just the foundation color for the bar
			if (percent > 0) {
				int ex = 0;
				int w = 60;
				// The left end shades from pure red, or pure green when reversed, to the colour at
				// twice scaler.
				Color colorStart = reverseColors ? Color.FromArgb(AlphaChannel, 0, 0xFF, 0) : Color.FromArgb(AlphaChannel, 0xFF, 0, 0);

				Color cEnd = EndPointColor(scaler*2);
				Rectangle rectGradient = new Rectangle(ex, 10, w, workingHeight - 20);
				LinearGradientBrush brushGradient = new LinearGradientBrush(rectGradient, colorStart, cEnd, 0f);
				grpImage.FillEllipse(brushGradient, rctLeftEllipse);

				// Background should fill square, no problem if percent is less than the "scaler"
				if (percent <= scaler) {
					grpImage.FillRectangle(bduotone, rctSquare);
				}
				else {
                    // the first rectangle of the gas gage
					int i = scaler + scaler3;
					ex = 30;  
 					w = scaler2; // dimensions of first rectangle

					// When percent ends inside this rectangle, its width shrinks in proportion and
					// i becomes percent, so the following percent > i check fails.
					if (percent < i) {
						w = (scaler3 - (i - percent)) * w / scaler3;
						i = percent;
					}

					// Each rectangle's gradient starts at the previous end colour, so the bar
					// shades continuously.
					cEnd = EndPointColor(scaler); // 25)
					colorStart = cEnd;
					cEnd = EndPointColor(i);
					
					Rectangle rctSquare1 = new Rectangle(ex, 10, w, workingHeight - 20);
					LinearGradientBrush bTest1 = new LinearGradientBrush(rctSquare1, colorStart, cEnd, 0f);
					grpImage.FillRectangle(bTest1, rctSquare1);
					bTest1.Dispose();

					if (percent > i) {
                        // the second rectangle of the gas gage
						i += scaler3;
						ex = 30 + scaler2; 
						if (percent < i) {
							// For percent 50 the second rectangle gets w = (26 - 13) * 65 / 26 =
							// 32 pixels, and drawing stops there.
							w = (scaler3 - (i - percent)) * w / scaler3;
							i = percent;
						}
						colorStart = cEnd;
						cEnd = EndPointColor(i);
					
						Rectangle rctSquare2 = new Rectangle(ex, 10, w, workingHeight - 20);
						LinearGradientBrush bTest2 = new LinearGradientBrush(rctSquare2, colorStart, cEnd, 0f);
						grpImage.FillRectangle(bTest2, rctSquare2);
						bTest2.Dispose();

						if (percent > i) {
                            // the third rectangle of the gas gage
							ex = 30 + 2 * scaler2; 
							i += scaler3;
							if (percent < i) {
								w = (scaler3 - (i - percent)) * w / scaler3;
								i = percent;
							}
							colorStart = cEnd;
							cEnd = EndPointColor(i);
					
							Rectangle rctSquare3 = new Rectangle(ex, 10, w, workingHeight - 20);
							LinearGradientBrush bTest3 = new LinearGradientBrush(rctSquare3, colorStart, cEnd, 0f);
							grpImage.FillRectangle(bTest3, rctSquare3);
							bTest3.Dispose();

							// Only exactly 100 colours the right end; 89 to 99 leave it blue.
							if (percent == 100) {  // fill right length with right half of first cirlce
								ex = workingWidth  - 40;
								w = 40;
								colorStart = EndPointColor(100 - scaler*2);
								cEnd = reverseColors ? Color.FromArgb(AlphaChannel, 0xff, 0, 0) : Color.FromArgb(AlphaChannel, 0, 0xff, 0);
								Rectangle rectGradient1 = new Rectangle(ex, 10, w, workingHeight - 20);
								LinearGradientBrush brushGradient1 = new LinearGradientBrush(rectGradient1, colorStart, cEnd, 0f);
								grpImage.FillEllipse(brushGradient1, rctRightEllipse);
								brushGradient1.Dispose();
							}
						}
					}
				}
				brushGradient.Dispose();
			}
			// End background image drawing..

			if (description.Length == 0)
				description = string.Format("{0}%", percent);
			else
				description = string.Format("{0} ({1}%)", description, percent);

			grpImage.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias; // DPD-01003 line added to get US fonts

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;

			SolidBrush sb = new SolidBrush(Color.Black);
            //DPD-01003 use Arial font to get US fonts
			Font font = new Font("Arial", 11); 
			// The label, "50%" or "Disk (50%)" when a description is given, is centred on the
			// canvas in 11-point Arial.
			grpImage.DrawString(description, font, sb, workingWidth / 2, workingHeight / 2, sf);
			font.Dispose();
			sb.Dispose();
			sf.Dispose();
			bduotone.Dispose();
			pBorder.Dispose();
			p.Dispose();
			grpImage.Dispose();

			// Only a differing width triggers a resize; ResizeImage keeps the aspect ratio, so the
			// requested height may not be met.
			if (workingWidth != imageWidth) {
				Bitmap original = bmpImage;
				bmpImage = ResizeImage(original, imageWidth, imageHeight);
				original.Dispose();
			}

			return bmpImage;
		}

		public string Draw(int imageWidth, int imageHeight, int percent) {
			// The name is new on each call, so the exists check passes and a fresh PNG is written.
			string shortGuid = "zz" + Guid.NewGuid().ToString().Replace("-", "");
			string path = "";
			string relativePath = "images/";
			path = HttpContext.Current.Server.MapPath(relativePath);
			path = System.IO.Path.Combine(path, shortGuid + ".png");
			if (!File.Exists(path)) {
				Bitmap bmpImage = DrawImage(imageWidth, imageHeight, percent, "");
				bmpImage.Save(path);
				bmpImage.Dispose();
			}

			return string.Format("{0}{1}{2}", relativePath, shortGuid, ".png");
		}

		/// <summary>
		/// Picks the band the percent falls in and scales the colour by percent divided by that
		/// band's upper bound. With defaults 20/60/80, 11 gives (140, 0, 0), 37 gives (157, 157,
		/// 0), 70 gives (143, 143, 0) and 90 gives (0, 229, 0).
		/// </summary>
		private Color EndPointColor(int endPointPercent) {
			Color	result;
			if (reverseColors) {
				if (endPointPercent <= SafePercent) {
					float ratio = ((float)endPointPercent) / SafePercent;
					result = Color.FromArgb(AlphaChannel, 0, (int)(255f * ratio), 0);
				}
				else if (endPointPercent <= WarningPercent) {
					float ratio = ((float)endPointPercent) / WarningPercent;
					result = Color.FromArgb(AlphaChannel, (int)(255f * ratio), (int)(255f * ratio), 0);
				}
				else if (endPointPercent <= CriticalPercent) {
					float ratio = ((float)endPointPercent) / CriticalPercent;
					result = Color.FromArgb(AlphaChannel, (int)(255 - (128f * ratio)), (int)(255 - (128f * ratio)), 0);
				}
				else {
					float ratio = ((float)endPointPercent) / 100;
					result = Color.FromArgb(AlphaChannel, (int)(255f * ratio), 0, 0);
				}
			}
			else {
				if (endPointPercent <= CriticalPercent) {
					float ratio = ((float)endPointPercent) / CriticalPercent;
					result = Color.FromArgb(AlphaChannel, (int)(255f * ratio), 0, 0);
				}
				else if (endPointPercent <= WarningPercent) {
					float ratio = ((float)endPointPercent) / WarningPercent;
					result = Color.FromArgb(AlphaChannel, (int)(255f * ratio), (int)(255f * ratio), 0);
				}
				else if (endPointPercent <= SafePercent) {
					float ratio = ((float)endPointPercent) / SafePercent;
					result = Color.FromArgb(AlphaChannel, (int)(255 - (128f * ratio)), (int)(255 - (128f * ratio)), 0);
				}
				else {
					float ratio = ((float)endPointPercent) / 100;
					result = Color.FromArgb(AlphaChannel, 0, (int)(255f * ratio), 0);
				}
			}
			return result;
		}

		private Bitmap RotateImage(Bitmap b, float angle)
		{
			//create a new empty bitmap to hold rotated image
			Bitmap returnBitmap = new Bitmap(b.Width, b.Height);
			//make a graphics object from the empty bitmap
			Graphics g = Graphics.FromImage(returnBitmap);
			//move rotation point to center of image
			g.TranslateTransform((float)b.Width / 2, (float)b.Height / 2);
			//rotate
			g.RotateTransform(angle);
			//move image back
			g.TranslateTransform(-(float)b.Width / 2, -(float) b.Height / 2);
			//draw passed in image onto graphics object
			g.DrawImage(b, new Point(0, 0));
			g.Dispose();
			return returnBitmap;
		}

		/// <summary>
		/// Scales by the smaller of the width and height ratios so the image fits the requested
		/// box: asking 128×80 from 256×80 gives ratios 0.5 and 1.0, hence 128×40.
		/// </summary>
		private Bitmap ResizeImage(Bitmap imgToResize, int width, int height) 
		{
			int sourceWidth = imgToResize.Width;
			int sourceHeight = imgToResize.Height;

			float nPercent = 0;
			float nPercentW = 0;
			float nPercentH = 0;

			nPercentW = ((float) width / (float)sourceWidth);
			nPercentH = ((float) height / (float)sourceHeight);
			if (nPercentH < nPercentW) 
				nPercent = nPercentH;
			else
				nPercent = nPercentW;

			int destWidth = (int) (sourceWidth * nPercent);
			int destHeight = (int) (sourceHeight * nPercent);
			Bitmap resizedImage = new Bitmap(destWidth, destHeight);
			Graphics graph = Graphics.FromImage(resizedImage);			
			graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			graph.DrawImage (imgToResize, 0, 0, destWidth, destHeight);
			graph.Dispose();
			return resizedImage;
		}
	}
}
