// Stand-in for the menu item list of the toolbar library (bd.Collections.MenuItemList): a plain
// working replacement.
using System.Collections;

namespace bd.Collections
{
	/// <summary>
	/// Menu items in order, handed to a ContextMenuControl.
	/// </summary>
	public class MenuItemList : CollectionBase
	{
		public int Add(bd.bg.ClickableMenuItem item)
		{
			return List.Add(item);
		}
	}
}
