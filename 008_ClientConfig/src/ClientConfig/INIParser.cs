using System;
using System.Collections;
using System.Runtime.InteropServices;
namespace ClientConfig
{
	public partial class INIParser
	{
		#region dll function
#if WINDOWS
		[DllImport("kernel32.dll")]
		private static extern bool WritePrivateProfileString(
			string lpApplicationName,
			string lpKeyName,
			string lpString,
			string lpFileName);

		[DllImport("kernel32.dll")]
		private static extern uint GetPrivateProfileString(
			string lpApplicationName,
			string lpKeyName,
			byte[] lpDefault,  
			byte[] buffer,
			int nSize,
			string lpFileName);

        [DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
        private static extern uint GetPrivateProfileStringW(
			string lpApplicationName,
			string lpKeyName,
			byte[] lpDefault,  
			byte[] buffer,
			int nSize,
			string lpFileName);
	
        [DllImport("kernel32.dll")]
		private static extern uint GetPrivateProfileSectionNames(
                    byte[] buffer,
                    int nSize,
                    string lpFileName
            );

        [DllImport("kernel32.dll")]
		private static extern uint GetPrivateProfileSection(
            string lpApplicationName,
            byte[] lpszReturnBuffer,
            int nSize,
            string lpFileName
            );

        [DllImport("kernel32.dll")]

        private static extern bool WritePrivateProfileSection(
            string lpAppName, 
            byte[] lpszReturnBuffer,
            string lpFileName
            );
#endif
	#endregion
        public INIParser( string siniFileName, string ssectionName )
        {
            iniFileName = siniFileName;
            sectionName = ssectionName;
        }

        public INIParser()
        {
        }

        private string iniFileName;
        public string INIFileName
        {
            get { return iniFileName; }
            set { iniFileName = value;}
        }

        private string sectionName;
        public string SectionName
        {
            get { return sectionName; }
            set { sectionName = value; }
        }


        public bool csDeletePrivateProfileString( string lpKeyName ) 
	    {
		    return WritePrivateProfileString(sectionName, lpKeyName, null, iniFileName); 
	    }	

        public virtual bool csWritePrivateProfileString(string lpKeyName, string lpString) 
        {
		    return WritePrivateProfileString(sectionName,lpKeyName,lpString,iniFileName); 
	    }
    	
        public virtual bool csWritePrivateProfileStringWithMaxKey( string partialKey, string lpString ) 
        {
            ArrayList allKeysValue = csGetPrivateProfileSection();
            string keyname = partialKey + "C" + (allKeysValue.Count + 1);
		    return WritePrivateProfileString(sectionName, keyname , lpString, iniFileName); 
	    }
    	
	    
        //delete a key and value
        public bool csDeletePrivateProfileKey( string sKeyName ) 
	    {
		    return WritePrivateProfileString(sectionName, sKeyName, null, iniFileName); 
	    }
    	
	    
        //get value of a key
        public virtual string csGetPrivateProfileString( string sKeyName )
        {
            uint lstr = csGetBufferLength(sKeyName, 2);
            System.Text.StringBuilder sb = new System.Text.StringBuilder( (int)lstr );
            byte[] lpName = new byte[ lstr ];
            byte[] arrKey = new byte[ lstr ];

            lstr = GetPrivateProfileString( sectionName, sKeyName, lpName, arrKey, arrKey.Length, iniFileName );				
            System.Text.Encoding fEncoding = System.Text.Encoding.Default;
            char[] charArr = fEncoding.GetChars(arrKey, 0, (int)lstr);

            string newstring = "";
            sb.Append(charArr);
            newstring = newstring + sb;
            return  newstring;				
        }

        public virtual string csGetPrivateProfileStringW(string sKeyName)
        {
            uint lstr = csGetBufferLength(sKeyName, 2);
            System.Text.StringBuilder sb = new System.Text.StringBuilder((int)lstr);
            byte[] lpName = new byte[lstr];
            byte[] arrKey = new byte[lstr];

            lstr = GetPrivateProfileStringW(sectionName, sKeyName, lpName, arrKey, arrKey.Length / 2, iniFileName);
            lstr *= 2;
            System.Text.Encoding fEncoding = System.Text.Encoding.Unicode;
            char[] charArr = fEncoding.GetChars(arrKey, 0, (int)lstr);

            string newstring = "";
            sb.Append(charArr);
            newstring = newstring + sb;
            return newstring;
        }

        //Get ArrayList form btye[]
        private ArrayList GetStringArrayFromBuf( byte[] arrayKeyvalue, int dataLen )
        {
            ArrayList arrayKeys = new ArrayList();
            string newstring = "";
            int newstart = 0;
            for( int i=0;i<dataLen;i++ )
            {
                if( arrayKeyvalue[ i + 1] == 0)
                {	
                    System.Text.Encoding fEncoding = System.Text.Encoding.Default;
                    char[] charArr = fEncoding.GetChars(arrayKeyvalue, newstart, i+1-newstart);
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.Append(charArr);
                    newstring = "";
                    newstring = newstring + sb;

                    arrayKeys.Add(newstring);

                    i ++;
                    newstart = i + 1;
                }
            }
            return  arrayKeys;	
        }
    	
	    
        public ArrayList csGetPrivateProfileSectionNames()
        {
            uint lstrt = csGetBufferLength(0);
            byte[] arrSecNames = new byte[ lstrt ];
            uint lstr = GetPrivateProfileSectionNames( arrSecNames, arrSecNames.Length, iniFileName );
            return GetStringArrayFromBuf( arrSecNames, (int)lstr );
        }

        public ArrayList csGetPrivateProfileSection()
        {
            uint lstrt = csGetBufferLength(1);
            byte[] arrSecNames = new byte[ lstrt ];
            uint lstr = GetPrivateProfileSection( sectionName, arrSecNames, arrSecNames.Length, iniFileName );
            return GetStringArrayFromBuf( arrSecNames, (int)lstr );
        }
        

        public bool csWritePrivateProfileSection( System.Collections.Specialized.NameValueCollection namevalueList )
        {
            return WritePrivateProfileSection( sectionName, GetByteArrayFromNameValueList( namevalueList ), iniFileName );
        }
        
        private byte[] GetByteArrayFromNameValueList( System.Collections.Specialized.NameValueCollection namevalueList )
        {
            int lstr = GetNameValueByteLength( namevalueList ) + 1;
            byte[] bytearray = new byte[ lstr ];
            int startpos = 0;
            for( int i=0; i<namevalueList.Count; i++ )
            {
                string name = namevalueList.GetKey( i );
                string val = namevalueList[i];
                System.Text.Encoding fEncoding = System.Text.Encoding.Default;
                byte[] namebyte = fEncoding.GetBytes(name);
                byte[] valbyte = fEncoding.GetBytes(val);

                namebyte.CopyTo( bytearray, startpos );
                startpos += namebyte.Length;

                bytearray[startpos] = System.Convert.ToByte( '=' );
                startpos ++;

                valbyte.CopyTo( bytearray, startpos );
                startpos += valbyte.Length;

                bytearray[startpos] = System.Convert.ToByte( 0 );
                startpos ++;
            }
            bytearray[startpos] = System.Convert.ToByte( 0 );
            return bytearray;
        }

        ////Get the align length of given key and value
        private int GetNameValueByteLength ( string name, string valuex ) 
        {
            System.Text.Encoding fEncoding = System.Text.Encoding.Default;
            byte[] namebyte = fEncoding.GetBytes(name);
            byte[] valbyte = fEncoding.GetBytes(valuex);
            return namebyte.Length + valbyte.Length + 2;
        }

        private int GetNameValueByteLength( System.Collections.Specialized.NameValueCollection namevalueList )
        {
            int totallength = 0;
            for( int i=0; i<namevalueList.Count; i++ )
            {
                string name = namevalueList.GetKey( i );
                string val = namevalueList[i];
                totallength += GetNameValueByteLength( name, val );
            }	
            return totallength;
        }

        private uint csGetBufferLength( string sKeyName, int nFunc )
        {
            int nLoopTime = 0;
            uint nBufferLength = 0;
		
            uint  dwRet = 0;
            uint nTryCount = (uint)STEP_INCREASE_LENGTH;

            while (true)
            {
                nBufferLength = (uint)(nTryCount * (nLoopTime + 1));
                byte[] byteKeyName = new byte[ (int)nBufferLength];
                byte[] arrKey = new byte[ nBufferLength ];

                if (nFunc == 2)
                    dwRet = GetPrivateProfileString(sectionName,sKeyName,byteKeyName,arrKey,arrKey.Length,iniFileName);		
                else
                {
                    //nFunc == 1
                    break;
                }

                if (dwRet + 1 < nBufferLength)
                    return nBufferLength;
		
                if( nBufferLength >= MAX_BUFFER_LENGTH )
                    return nBufferLength;
		
                nLoopTime ++;		
            }

            return nBufferLength;
        }

        private uint csGetBufferLength( int nFunc )
        {
            int nLoopTime = 0;
            uint nBufferLength = 0;
		
            uint dwRet = 0;
            uint nTryCount = (uint)STEP_INCREASE_LENGTH;


            while (true)	//loop increase buffer size
            {
                nBufferLength = (uint)(nTryCount * (nLoopTime + 1));
                byte[] byteKeyNames = new byte[ nBufferLength ];
                switch( nFunc )
                {
                    case 1:
                        dwRet = GetPrivateProfileSection( sectionName, byteKeyNames, byteKeyNames.Length, iniFileName );					
                        break;
                    case 0:
                        dwRet = GetPrivateProfileSectionNames(byteKeyNames, byteKeyNames.Length, iniFileName);
                        break;
                }

                if (dwRet + 2 < nBufferLength)
                    return nBufferLength;
                
                if( nBufferLength >= MAX_BUFFER_LENGTH )
                    return nBufferLength;


                nLoopTime ++;		
            }		
        }

        private static int MAX_BUFFER_LENGTH = 10240;
        private static int STEP_INCREASE_LENGTH = 512;  
	}

    public class CheckedListBoxItem
    {
        public CheckedListBoxItem()
        {
            NAME = "";
            KEY = "";
        }

        public CheckedListBoxItem(string name, string key)
        {
            NAME = name;
            KEY = key;
        }

        public string NAME;
        public string KEY;

        public override string ToString()
        {
            return NAME;
        }

        public override bool Equals(object obj)
        {
            CheckedListBoxItem other = obj as CheckedListBoxItem;
            if (other == null)
                return false;
            return other.KEY.ToUpper() == this.KEY.ToUpper();
        }

        public override int GetHashCode()
        {
            return KEY == null ? 0 : KEY.ToUpper().GetHashCode();
        }
    }
}
