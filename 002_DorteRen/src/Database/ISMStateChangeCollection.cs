/*
 * Defines a list of state change records and the record type itself. Each record holds an old and
 * a new value, the kind of change and a time stamp. ISMScan passes both types to its XML
 * serializer as extra known types.
 */
using System;
using System.Collections;

namespace DorteRen.Database 
{
	/// <summary>
	/// Summary description for ISMStateChangeCollection.
	/// </summary>
	[Serializable]
	public class ISMStateChangeCollection
	{
		private ArrayList aEntries;
		public int Count
		{
			get
			{
				return aEntries.Count;
			}
		}
		
		public void Add(ISMStateChange stateChange)
		{
			aEntries.Add(stateChange);
		}
		
		/// <summary>
		/// Returns null for an index at or past Count.
		/// </summary>
		public ISMStateChange Get(int index)
		{
			if (aEntries.Count > index)
			{
				return (ISMStateChange)aEntries[index];
			}
			return null;
		}

		public ISMStateChangeCollection()
		{
			aEntries = new ArrayList();
		}
	}



	[Serializable]
	public class ISMStateChange
	{
		public enum STATE_CHANGE_TYPE
		{
			Changed,New,Deleted
		}
    
    private string sOldValue = "";
    public string OldValue
    {
      get
      {
        return sOldValue;
      }
      set
      {
        sOldValue = value;
      }
    }
    
    private string sNewValue = "";
    public string NewValue
    {
      get
      {
        return sNewValue;
      }
      set
      {
        sNewValue = value;
      }
    }
    
    private STATE_CHANGE_TYPE sStateChange;
    public STATE_CHANGE_TYPE StateChange
    {
      get
      {
        return sStateChange;
      }
      set
      {
        sStateChange = value;
      }
    }
    
    private DateTime dtTimeStamp;
    public DateTime TimeStamp
    {
      get
      {
        return dtTimeStamp;
      }
      set
      {
        dtTimeStamp = value;
      }
    }

		/// <summary>
		/// Stamps the record with local time from DateTime.Now. The serializer uses this
		/// constructor, and a TimeStamp element read from XML then replaces the value.
		/// </summary>
		public ISMStateChange()
		{
			dtTimeStamp = DateTime.Now;
		}
	}
}
