
namespace DorteRen.Database
{
	//! Handles oqueries against a scheduler database.
	/*!
* All calls for clients schedulers should call this class over the standard
* SingleDatabase class.
*/
	public class SingleSchedulerDatabase : SingleDatabase
	{
		//! Empty contructor
		public SingleSchedulerDatabase() {}

		//! Constructor - Instantiates an object using passed connection string.
		public SingleSchedulerDatabase(string sConString): base(sConString)
		{
			Connect();
		}
	}
}
