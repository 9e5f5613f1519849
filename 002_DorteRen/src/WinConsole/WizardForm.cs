/*
 * A page of a wizard: Back, Next and Cancel at the bottom. Next stores the page (UpdateObject)
 * and moves on (GoToNext); each page shows the following one modally at its own position and,
 * when the user comes back (GoneBack), shows itself again. Cancel ends the whole chain.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorteRen.WinConsole
{
	public class WizardForm : Form
	{
		protected Button Back = new Button();
		protected Button Next = new Button();
		protected Button Cancel = new Button();

		/// <summary>Set by Cancel; read by pages that run work in the background.</summary>
		public static bool m_bCancelled = false;

		private bool m_bGoneBack = false;

		public WizardForm()
		{
			m_bCancelled = false;
			ClientSize = new Size(352, 250);
			Back.Text = "< Back";
			Next.Text = "Next >";
			Cancel.Text = "Cancel";
			Back.SetBounds(108, 214, 75, 23);
			Next.SetBounds(188, 214, 75, 23);
			Cancel.SetBounds(270, 214, 75, 23);
			Back.Click += delegate(object s, EventArgs e) { Back_Click(s, e); };
			Next.Click += delegate(object s, EventArgs e) { Next_Click(s, e); };
			Cancel.Click += delegate(object s, EventArgs e) { Cancel_Click(s, e); };
			Controls.Add(Back);
			Controls.Add(Next);
			Controls.Add(Cancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
		}

		/// <summary>True when the page was left with Back.</summary>
		public bool GoneBack
		{
			get { return m_bGoneBack; }
		}

		/// <summary>The first page of a wizard has no Back.</summary>
		public bool NoBack
		{
			set { Back.Enabled = !value; }
		}

		/// <summary>Fills the page from the object being built.</summary>
		public virtual void UpdateForm()
		{
			EnableNext();
		}

		/// <summary>Stores the page into the object being built.</summary>
		protected virtual void UpdateObject()
		{
		}

		/// <summary>Moves on: the base hides this page, which ends its dialog.</summary>
		protected virtual void GoToNext()
		{
			Hide();
		}

		protected virtual void EnableNext()
		{
		}

		protected virtual void Next_Click(object sender, EventArgs e)
		{
			m_bGoneBack = false;
			UpdateObject();
			GoToNext();
		}

		protected virtual void Back_Click(object sender, EventArgs e)
		{
			m_bGoneBack = true;
			Hide();
		}

		protected virtual void Cancel_Click(object sender, EventArgs e)
		{
			m_bCancelled = true;
			m_bGoneBack = false;
			Hide();
		}

		/// <summary>
		/// Mono's ShowDialog disables every open form (the page too, when its handle was made before it was
		/// shown) and enables them again only when a dialog is closed, not when it is hidden as these pages
		/// are: a shown page takes input, and a page hidden again enables the forms it found disabled.
		/// </summary>
		private readonly System.Collections.Generic.List<Form> m_Disabled = new System.Collections.Generic.List<Form>();

		protected override void OnShown(EventArgs e)
		{
			if (Modal)
			{
				Enabled = true;
				foreach (Form f in Application.OpenForms)
					if (f != this && !f.Enabled) m_Disabled.Add(f);
			}
			base.OnShown(e);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (!Visible)
			{
				foreach (Form f in m_Disabled) f.Enabled = true;
				m_Disabled.Clear();
			}
		}

		/// <summary>Shows the page "to" where "from" is.</summary>
		public void SetPosition(Form from, Form to)
		{
			to.StartPosition = FormStartPosition.Manual;
			to.Location = from.Location;
		}
	}
}
