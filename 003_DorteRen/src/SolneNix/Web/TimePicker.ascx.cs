/*
 * A 12-hour time picker made of hour, minute and AM/PM drop-downs. On the first load it fills the
 * minute list and selects the current time. SetTime turns a 24-hour time into the three
 * selections, and Hour24 turns them back. Hour and Minute read and write single lists, and a
 * failed lookup leaves the selection as it is.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace SolneNix.Web
{
	public class TimePicker : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList Hours;
		protected System.Web.UI.WebControls.DropDownList Min;
		protected System.Web.UI.WebControls.DropDownList AMPM;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				BuildStatics();
				SetToNow();
			}
		}

		public void SetTime(System.DateTime dt)
		{
			int hr = dt.Hour;
			AMPM.ClearSelection();
			// Example 15:07 gives PM, hour 3, minute 7; 12:xx stays hour 12 with PM.
			if(hr>=12)
			{
				AMPM.Items.FindByValue("PM").Selected=true;
				if(dt.Hour>12)
					hr=dt.Hour-12;
			}
			else
				AMPM.Items.FindByValue("AM").Selected=true;
			// Midnight (hour 0) is shown as 12 AM.
			if(hr==0)
				hr=12; //24 hour format conversion only worx if it is 12;

			try
			{
				Hours.ClearSelection();
				// FindByValue returns null for an unknown value, and the empty catch absorbs the
				// resulting exception, so that list is left with no selection.
				Hours.Items.FindByValue(hr.ToString()).Selected=true;
			}
			catch{}
			try
			{
				Min.ClearSelection();
				Min.Items.FindByValue(dt.Minute.ToString()).Selected=true;
			}
			catch{}
		}

		public void SetTime(int iHour, int iMin)
		{
			// Uses today's date; an hour outside 0 to 23 or a minute outside 0 to 59 makes the
			// DateTime constructor throw.
			System.DateTime dt = new DateTime(System.DateTime.Now.Year,System.DateTime.Now.Month,System.DateTime.Now.Day,iHour,iMin,0,0);
			SetTime(dt);
		}

		public int Hour24
		{
			get
			{
				int hour;
				try
				{
					hour = Convert.ToInt32(Hours.SelectedValue);
				}
				catch
				{
					// If the hour list holds no number, it falls back to the current hour modulo
					// 12.
					hour = System.DateTime.Now.Hour%12;
				}
				// Example: 12 AM gives 0, 3 AM gives 3, 12 PM gives 12, 3 PM gives 15.
				if(AMPM.SelectedValue=="AM")
				{
					if(hour==12)
						return 0;
					else
						return hour;
				}
				else
				{
					if(hour==12)
						return hour;
					else
						return hour+12;
				}
			}
		}

		public int Hour
		{
			get
			{
				try
				{
					return Convert.ToInt32(Hours.SelectedItem.Value);
				}
				catch
				{
					return -1;
				}
			}
			set
			{
				try
				{
					Hours.ClearSelection();
					// If no hour item matches, the exception skips the AM/PM update below.
					Hours.Items.FindByValue(value.ToString()).Selected=true;
					AMPM.ClearSelection();
					if(value>=12)
						AMPM.Items.FindByValue("PM").Selected=true;
					else
						AMPM.Items.FindByValue("AM").Selected=true;
				}
				catch{}
			}
		}

		public int Minute
		{
			get
			{
				try
				{
					return Convert.ToInt32(Min.SelectedItem.Value);
				}
				catch
				{
					return -1;
				}
			}
			set
			{
				try
				{
					Min.ClearSelection();
					// Minute values are unpadded, so 5 matches the item shown as "05".
					Min.Items.FindByValue(value.ToString()).Selected=true;
				}
				catch
				{}
			}
		}

		public string AmPm
		{
			get
			{
				return AMPM.SelectedValue;
			}
		}

		private void BuildStatics(){
			for(int i=0; i<60; i++){
				string mnts =i.ToString();
				if(i<10)
					mnts = "0" + mnts;
				// Text is padded to two digits and the value is not; for example, 5 shows "05"
				// with the value "5".
				Min.Items.Add(new ListItem(mnts,i.ToString()));
			}
		}

		private void SetToNow()
		{
			System.DateTime dt = DateTime.Now;
			SetTime(dt);
		}


		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
