/*
 * Row layout shared by the console's small dialogs that build their controls in code: a label
 * and an input per row, OK/Cancel of OKCancelForm at the bottom.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	internal static class DialogLayout
	{
		public const int LabelWidth = 130;

		/// <summary>Puts a label and the input on the next row of the form and returns the input.</summary>
		public static T AddRow<T>(Form form, ref int y, string label, T input) where T : Control
		{
			Label lbl = new Label();
			lbl.Text = label;
			lbl.Location = new Point(12, y + 3);
			lbl.Size = new Size(LabelWidth, 20);
			form.Controls.Add(lbl);
			input.Location = new Point(12 + LabelWidth + 6, y);
			if (input.Width < 200 && !(input is CheckBox)) input.Width = form.ClientSize.Width - LabelWidth - 36;
			form.Controls.Add(input);
			y += 28;
			return input;
		}

		/// <summary>Places the OK/Cancel buttons of OKCancelForm under the rows and sizes the form.</summary>
		public static void Finish(Form form, Button ok, Button cancel, int y, string title)
		{
			ok.Text = Properties.Resources.OK;
			cancel.Text = Properties.Resources.Cancel;
			ok.Anchor = cancel.Anchor = AnchorStyles.None;
			form.ClientSize = new Size(form.ClientSize.Width, y + 44);
			ok.Location = new Point(form.ClientSize.Width - 190, y + 10);
			cancel.Location = new Point(form.ClientSize.Width - 96, y + 10);
			form.Text = title;
			form.StartPosition = FormStartPosition.CenterParent;
		}
	}
}
