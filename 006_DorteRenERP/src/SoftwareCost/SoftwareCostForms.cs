/*
 * The cost editor of one product in one group, and the software cost settings dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DorteRen.WinConsole;
using DorteRen.ERP.Properties;

namespace DorteRen.SoftwareCost
{
	/// <summary>
	/// Takes no arguments. It is raised by Done both after a successful save and when Cancel is
	/// pressed, so a listener cannot tell which of the two happened.
	/// </summary>
	public delegate void ProductCostEditCtlDoneEvent();

	/// <summary>
	/// Edits the cost of one product. LoadProductCost must run before Save is pressed, because
	/// btnSave_Click writes into the ProductCost it was given.
	/// </summary>
	public class ProductCostEditCtl : UserControl
	{
		private Label lblProduct = new Label();
		private NumericUpDown numPrice = new NumericUpDown();
		private CheckBox chkAlternative = new CheckBox();
		private NumericUpDown numDays = new NumericUpDown();
		private Button btnSave = new Button();
		private Button btnCancel = new Button();
		/// <summary>
		/// The same instance passed to LoadProductCost. Save changes its fields in place before
		/// storing it, so the caller's object already holds the edits even when the save fails.
		/// </summary>
		private ProductCost m_Cost;

		public event ProductCostEditCtlDoneEvent ProductCostEditCtlDone;

		public ProductCostEditCtl()
		{
			// The NumericUpDown Minimum stays at its default of 0, so both boxes accept values
			// from 0 up to these maximums.
			numPrice.Maximum = 100000000; numPrice.DecimalPlaces = 2;
			numDays.Maximum = 10000;
			lblProduct.SetBounds(8, 8, 400, 20);
			Row(Resources.Cost_per_unit, 36, numPrice);
			chkAlternative.Text = Resources.Use_Alternative_Price;
			chkAlternative.SetBounds(160, 62, 240, 22);
			Row(Resources.Unused_After, 92, numDays);
			btnSave.Text = Resources.Save;
			btnCancel.Text = Resources.Cancel;
			btnSave.SetBounds(160, 124, 75, 23);
			btnCancel.SetBounds(245, 124, 75, 23);
			btnSave.Click += new EventHandler(btnSave_Click);
			btnCancel.Click += delegate { Done(); };
			Controls.AddRange(new Control[] { lblProduct, chkAlternative, btnSave, btnCancel });
		}

		/// <summary>
		/// Places a label at x 8, set 2 pixels lower than its control at x 160 so the two line up.
		/// It adds both to Controls, which is why numPrice and numDays are missing from the
		/// AddRange below.
		/// </summary>
		private void Row(string text, int y, Control c)
		{
			Label l = new Label();
			l.Text = text;
			l.SetBounds(8, y + 2, 148, 20);
			c.SetBounds(160, y, 120, 20);
			Controls.Add(l);
			Controls.Add(c);
		}

		public void LoadProductCost(ProductCost pc, Product prod)
		{
			m_Cost = pc;
			lblProduct.Text = prod.Title + " " + prod.Version;
			// Setting Value outside Minimum..Maximum throws, so stored values are clamped first.
			// For example, a price of -5 shows as 0, and 200000000 shows as 100000000.
			numPrice.Value = Math.Min(numPrice.Maximum, Math.Max(0, pc.Price));
			// Any positive stored value shows as checked. Saving writes it back as exactly 1 or 0.
			chkAlternative.Checked = pc.UseAlternativePrice > 0;
			numDays.Value = Math.Min(numDays.Maximum, Math.Max(0, pc.DaysNotUsedLimit));
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			m_Cost.Price = numPrice.Value;
			m_Cost.UseAlternativePrice = chkAlternative.Checked ? 1 : 0;
			m_Cost.DaysNotUsedLimit = (int)numDays.Value;
			// On failure the message shows and the editor stays open without raising the done
			// event.
			if (!new SoftwareCost().SaveProductCost(m_Cost))
			{
				MessageBox.Show(Resources.Error_saving_report, Resources.Error);
				return;
			}
			Done();
		}

		private void Done()
		{
			if (ProductCostEditCtlDone != null) ProductCostEditCtlDone();
		}
	}

	public class SoftwareCostSettingsForm : OKCancelForm
	{
		private TextBox txtCurrency = new TextBox();
		private NumericUpDown numDays = new NumericUpDown();

		public SoftwareCostSettingsForm()
		{
			ClientSize = new Size(360, 110);
			numDays.Maximum = 10000;
			Label l1 = new Label(), l2 = new Label();
			l1.Text = "Currency";
			l2.Text = Resources.Unused_After;
			l1.SetBounds(12, 14, 140, 20); txtCurrency.SetBounds(160, 12, 80, 20);
			l2.SetBounds(12, 42, 140, 20); numDays.SetBounds(160, 40, 80, 20);
			Controls.AddRange(new Control[] { l1, txtCurrency, l2, numDays });
			btnOK.Text = Resources.OK;
			btnCancel.Text = Resources.Cancel;
			btnOK.Location = new Point(170, 76);
			btnCancel.Location = new Point(264, 76);
			Text = Resources.System_Settings;
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>True when the dialog was closed with OK.</summary>
		public bool OK
		{
			// Inverts Cancelled, so it is true only after OK.
			get { return !Cancelled; }
		}

		public void LoadSettings(SoftwareCostSettings s)
		{
			txtCurrency.Text = s.CurrencySymbol;
			// Clamped for the same reason as in the editor: 20000 days shows as 10000.
			numDays.Value = Math.Min(numDays.Maximum, Math.Max(0, s.DaysNotUsedLimit));
		}

		public SoftwareCostSettings GetSettings()
		{
			// Builds a new object on each call with just these two fields set.
			SoftwareCostSettings s = new SoftwareCostSettings();
			s.CurrencySymbol = txtCurrency.Text;
			s.DaysNotUsedLimit = (int)numDays.Value;
			return s;
		}
	}
}
