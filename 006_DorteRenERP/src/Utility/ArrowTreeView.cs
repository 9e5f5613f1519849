/*
 * The console screens name the arrow tree view under DorteRen.Database.Common; it is the
 * DorteRen.Utility.ArrowTreeView of the database library.
 */
namespace DorteRen.Database.Common
{
	public class ArrowTreeView : DorteRen.Utility.ArrowTreeView
	{
	}
}
