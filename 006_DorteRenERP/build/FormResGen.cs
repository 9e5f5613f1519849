/*
 * Build step: turns the form layout files (src/Forms/<Class>.resx, plain text) into the
 * .resources that ComponentResourceManager reads. Typed values are converted with their
 * TypeConverter (Point, Size, DockStyle ...). An ImageListStreamer entry gives the number of
 * images of an image list whose pictures are not shipped: that many blank placeholders are made.
 * Usage: mono FormResGen.exe <outdir> <file.resx>...
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

static class FormResGen
{
	static int Main(string[] args)
	{
		for (int i = 1; i < args.Length; i++)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(args[i]);
			string outFile = Path.Combine(args[0], Path.GetFileNameWithoutExtension(args[i]) + ".resources");
			using (ResourceWriter w = new ResourceWriter(outFile))
			{
				foreach (XmlElement d in doc.SelectNodes("/root/data"))
				{
					string name = d.GetAttribute("name");
					string value = d["value"] == null ? "" : d["value"].InnerText;
					string type = d.GetAttribute("type");
					if (type.Length == 0)
						w.AddResource(name, value);
					else if (type.StartsWith("System.Windows.Forms.ImageListStreamer"))
						w.AddResource(name, BlankImages(int.Parse(value)));
					else
					{
						Type t = Find(type.Split(',')[0].Trim());
						w.AddResource(name, TypeDescriptor.GetConverter(t).ConvertFromInvariantString(value));
					}
				}
			}
		}
		return 0;
	}

	static Type Find(string name)
	{
		foreach (Type known in new Type[] { typeof(int), typeof(Point), typeof(Form) })
		{
			Type t = known.Assembly.GetType(name);
			if (t != null) return t;
		}
		throw new TypeLoadException(name);
	}

	/// <summary>
	/// An image list stream of blank (white) 16x16 images. Mono's ImageListStreamer serialises only the
	/// images and size it was read with, so both are filled in here before it is written.
	/// </summary>
	static ImageListStreamer BlankImages(int count)
	{
		ImageList il = new ImageList();
		il.ImageSize = new Size(16, 16);
		Image[] images = new Image[count];
		for (int i = 0; i < count; i++)
		{
			Bitmap b = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(b))
				g.Clear(Color.White);
			images[i] = b;
			il.Images.Add(images[i]);
		}
		ImageListStreamer s = il.ImageStream;
		BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
		FieldInfo fImages = typeof(ImageListStreamer).GetField("images", f);
		FieldInfo fSize = typeof(ImageListStreamer).GetField("image_size", f);
		if (fImages != null && fSize != null)
		{
			fImages.SetValue(s, images);
			fSize.SetValue(s, il.ImageSize);
		}
		return s;
	}
}
