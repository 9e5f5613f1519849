/*
 * Keeps an in-memory list of Token objects that can be filled from the MP_Tokens table through
 * AddonDatabase.Get_TableValues or from an XML file, and written back either token by token to the
 * database or as one XML file. ReplaceTokens then substitutes each token's Value wherever its
 * Title appears wrapped in the START and END markers. The database methods report failure by
 * returning false and setting LastError; the XML methods only return false.
 */
using System;
using System.Xml;
using System.Collections;
using System.Data;
using DorteRen.Utility;

namespace DorteRen.Database
{
	/// <summary>
	/// A list of tokens.
	/// </summary>
	public class TokenList
	{
		/// <summary>
		/// Holds Token instances only, since every reader casts its items to Token; Items hands out
		/// this same list, so callers can change it directly.
		/// </summary>
		private ArrayList	m_Items = new ArrayList ();
		private string		m_LastError = "";

		private const string TOKENS = "Tokens";
		private const string TOKEN = "Token";
		private const string TITLE = "Title";
		private const string NAME = "Name";
		private const string VALUE = "Value";

		public const string START = "<";
		public const string END = ">";
		/// <summary>
		/// The backslash comes first so ReplaceChars escapes it before adding new backslashes for
		/// the other characters; "a.b" becomes "a\.b".
		/// </summary>
		private const string REPLACECHARS = "\\.$^{[(|)*+?";

		public string LastError
		{
			get
			{
				return m_LastError;
			}
		}

		public TokenList () {}			// Null.

		public TokenList (AddonDatabase db)
		{
			LoadDB (db);
		}

		/// <summary>
		/// The list is cleared before the query, so a failed query leaves it empty; a missing or
		/// unreadable column leaves that field as 0 or "" rather than skipping the row.
		/// </summary>
		public bool LoadDB (AddonDatabase db)
		{
			try
			{
				m_Items.Clear ();

				string sSQL = "Select * from MP_Tokens";
				DataTable dt = db.Get_TableValues (sSQL);

				for (int i = 0; i < dt.Rows.Count; i++)
				{
					int iID = 0;

					try
					{
						iID = Convert.ToInt32 (dt.Rows [i]["MP_Tokens_Idn"]);
					}
					catch {}

					string sTitle = "";

					try
					{
						sTitle = dt.Rows [i][TITLE].ToString ();
					}
					catch {}

					string sName = "";

					try
					{
						sName = dt.Rows [i]["TName"].ToString ();
					}
					catch {}

					string sValue = "";

					try
					{
						sValue = dt.Rows [i][VALUE].ToString ();
					}
					catch {}

					m_Items.Add (new Token (iID, sTitle, sName, sValue));
				}

				return true;
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Keeps saving after a failing token; returns false if any token failed, with LastError
		/// holding the last failure.
		/// </summary>
		public bool SaveDB (AddonDatabase db)
		{
			try
			{
				Token token = null;
				bool bSave = true;

				for (int i = 0; i < m_Items.Count; i++)
				{
					token = (Token) m_Items [i];
					if (!token.SaveToken (db))
					{
						bSave = false;
						m_LastError = token.LastError;
					}
				}
				return bSave;
			}
			catch (Exception ex)
			{
				m_LastError = ex.Message;
				return false;
			}
		}

		public bool SaveXML (string sFile)
		{
			try
			{
				XmlDocument xmldoc = new XmlDocument ();

				XmlElement xmlRoot = xmldoc.CreateElement (TOKENS);

				for (int i = 0; i < m_Items.Count; i++)
				{
					Token token = (Token) m_Items [i];

					XmlElement el = xmldoc.CreateElement (TOKEN);

					el.SetAttribute (TITLE, token.Title);
					el.SetAttribute (NAME, token.Name);
					el.SetAttribute (VALUE, token.Value);
					xmlRoot.AppendChild (el);
				}

				xmldoc.AppendChild (xmlRoot);

				return MPFile.SaveTextFile (sFile, XmlStuff.ConvertXmlDocToString (xmldoc));
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool LoadXML (string sFile)
		{
			try
			{
				XmlDocument xmldoc = new XmlDocument ();
				xmldoc.Load (sFile);

				XmlElement xmlRoot = xmldoc.DocumentElement;
				// The path is absolute, so only Token elements directly under a root element named
				// Tokens are read.
				XmlNodeList nl = xmlRoot.SelectNodes ("/" + TOKENS + "/" + TOKEN);

				for (int i = 0; i < nl.Count; i++)
				{
					string sTitle = "";

					try
					{
						sTitle = nl [i].Attributes [TITLE].Value;
					}
					catch {}
					string sName = "";

					try
					{
						sName = nl [i].Attributes [NAME].Value;
					}
					catch {}
					string sValue = "";

					try
					{
						sValue = nl [i].Attributes [VALUE].Value;
					}
					catch {}

					// Remove any existing one and replace it with the imported one.
					for (int j = 0; j < m_Items.Count; j++)
					{
						Token t = (Token) m_Items [j];

						// The title match is case-sensitive and removes only the first match; the
						// imported token gets ID 0 and goes to the end of the list.
						if (t.Title == sTitle)
						{
							m_Items.Remove (t);
							break;
						}
					}

					m_Items.Add (new Token (0, sTitle, sName, sValue));
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public ArrayList Items
		{
			get
			{
				return m_Items;
			}
		}

		public string ReplaceTokens (string sText, bool bReplaceChars)
		{
			if (bReplaceChars)
			{
				sText = ReplaceChars (sText);
			}

			for (int i = 0; i < Items.Count; i++)
			{
				Token token = (Token) Items [i];
				// Tokens are applied in list order, so a value that itself contains another
				// <Title> can be replaced again by a later token; with Title "Host" and Value
				// "srv1", "ping <Host>" becomes "ping srv1".
				sText = sText.Replace (BuildToken (token.Title), token.Value);
			}

			return sText;
		}

		public string ReplaceChars (string sText)
		{
			for (int i = 0; i < REPLACECHARS.Length; i++)
			{
				sText = sText.Replace (REPLACECHARS.Substring (i, 1), "\\" + REPLACECHARS.Substring (i, 1));
			}
			return sText;
		}

		public string BuildToken (string sText)
		{
			return START + sText + END;
		}

		public static string StripToken (string sText)
		{
			// Each marker is removed independently, so "<Host" becomes "Host".
			if (sText.StartsWith (START)) sText = sText.Substring (START.Length);
			if (sText.EndsWith (END)) sText = sText.Substring (0, sText.Length - END.Length);

			return sText;
		}
	}
}
