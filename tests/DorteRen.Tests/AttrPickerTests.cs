/*
 * Drives CompAttrPicker2 on a real Windows Forms form. It registers the Computer object and a
 * Device Name attribute mapped to Computer.DeviceName, builds a CachedMetaData from the database,
 * and gives it to the picker with Computer as the root. The first tree node must read Computer.
 * Selecting the known path sets IsAttrSelected and an unknown path clears it.
 */
using System.Windows.Forms;
using DorteRen.Database;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>The attribute picker on a shown form builds its tree from the metadata and selects an attribute by BNF.</summary>
	[Collection("db")]
	public class AttrPickerTests
	{
		[Fact]
		public void PickerBuildsTreeAndSelectsAttribute()
		{
			SingleDatabase db = Db.Open();
			Assert.True(db.AddObject("Computer", "computer.bmp"), db.LastError);
			SingleObject so = new SingleObject();
			so.DB = db;
			db.AddAttribute(so.GetRelByBNF("Computer"), "Device Name", "VARCHAR", 255, "", "Computer", "DeviceName", -1, false, "");
			CachedMetaData cache = new CachedMetaData(ref db);

			using (Form form = new Form())
			{
				CompAttrPicker2 picker = new CompAttrPicker2 { Cache = cache, Root = "Computer" };
				form.Controls.Add(picker);
				form.Show();
				picker.BuildTree();
				Assert.Equal("Computer", picker.Tree.Nodes[0].Text);

				picker.SelectItem("Computer.Device Name");
				Assert.True(picker.IsAttrSelected);
				Assert.Equal("Device Name", picker.SelectedAttribute.Name);
				// A path that matches no attribute leaves IsAttrSelected false even right after a
				// valid selection.
				picker.SelectItem("Computer.No Such Thing");
				Assert.False(picker.IsAttrSelected);
				form.Close();
			}
		}
	}
}
