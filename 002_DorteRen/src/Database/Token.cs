using System;
using System.Windows.Forms;

namespace DorteRen.Database
{
	//! Encapsulates a token.
	public class Token
	{
		//! Empty Constructor
		public Token() {}

		//! Constructor
		public Token(string sTitle, string sName, string sValue)
		{
			m_Idn = 0;
			m_Title = sTitle;
			m_Name = sName;
			m_Value = sValue;
		}

		//! Constructor
		public Token(int tIdn, string sTitle, string sName, string sValue)
		{
			m_Idn = tIdn;
			m_Title = sTitle;
			m_Name = sName;
			m_Value = sValue;
		}


		//! Accessors
		public int Idn {get {return m_Idn;}}
		public string Title {get {return m_Title;} set {m_Title = value;}}
		public string Name {get {return m_Name;} set {m_Name = value;}}
		public string Value {get {return m_Value;} set {m_Value = value;}}
		public string LastError	{get {return m_LastError;}}


	
		//! Saves a token. 
		//! @return Returns True if the method completed successfully, and False if it encountered an error.
		public bool SaveToken(AddonDatabase db)
		{
			try
			{
				bool bRet = false;
				if (m_Idn == 0)
				{
					//attempt to get the Idn
					String sSQLCmd = "Select MP_Tokens_Idn from MP_Tokens where Title = ?";
					try
					{
						m_Idn = Convert.ToInt32(db.Get_Single_Value_Param(sSQLCmd, "Title", Title));
					}
					catch(FormatException)
					{
						m_Idn = 0;
					}
				}

				if (m_Idn == 0)
				{
					string[] sNames = {"Title", "TName", "Value"};
					string[] sValues = {Title, Name, Value};
					string sCommand = "Insert into MP_Tokens (Title, TName, Value) values (?,?,?)";

					bRet = db.Execute_Param(sCommand, sNames, sValues);
				}
				else
				{
					string[] sNames = {"Title", "TName", "Value", "MP_Tokens_Idn"};
					string[] sValues = {Title, Name, Value, m_Idn.ToString()};
					string sCommand = "Update MP_Tokens set Title = ?, TName = ?, Value = ? where MP_Tokens_Idn = ?";

					bRet = db.Execute_Param(sCommand, sNames, sValues);
				}

				if (!bRet)
					m_LastError = db.LastError;
				return bRet;
			}
			catch (Exception ex)
			{
				m_LastError = ex.GetType().ToString()
					+ " : " + ex.Message;
				return false;
			}
		}

		//! Delete a token from the database.
		//! @return Returns True if the method completed successfully, and False if it encountered an error.
		public bool DeleteToken(AddonDatabase db)
		{
			string sCommand = "Delete from MP_Tokens where MP_Tokens_Idn = ?";

			try
			{
				if (Idn == 0)
				{
					m_LastError = "Item Not in Database";
					return true;
				}

				
				bool bRet = db.Execute_Param(sCommand, "MP_Tokens_Idn", m_Idn.ToString());

				if (!bRet)
					m_LastError = db.LastError;
				return bRet;
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
				return false;
			}
		}
		

		//! Held values
		private int m_Idn = 0;
		private string m_Title = "";
		private string m_Name = "";
		private string m_Value = "";
		private string m_LastError = "";

	}
	
	//! Encapsultated ListView.
	public class TokenListViewItem : ListViewItem
	{
		
		public TokenListViewItem()
		{
			//We need two columns, one to contain the ListViewItem.Text, the other to display the Tkn.Value
			SubItems.Add("");
		}
	

		public TokenListViewItem(Token tkn) : this()
		{
			Tkn = tkn;
		}

		public Token Tkn
		{
			get
			{
				return m_Tkn;
			}
			set
			{
				m_Tkn = value;
				if (m_Tkn != null)
				{
					this.Text = m_Tkn.Name;
					this.SubItems[1].Text = m_Tkn.Value;
				}
			}
		}

		private Token m_Tkn = null;
	}
}
