// Stand-in for the button-style enum of the toolbar library: a plain working replacement.
//
// It sits in namespace App.HubConnect, not in a library namespace, because ConnectView.cs and
// MainLayout.cs name it unqualified while importing System.Windows.Forms, which has its own
// ToolBarButtonStyle; a declaration in the files' own namespace wins over both imports, so those
// files bind to it unchanged (gaps.md F02).
namespace App.HubConnect
{
	/// <summary>
	/// What a bd.bg.ToolBarButtonItem shows: a separator, a button (Button and PushButton look the
	/// same here), or a hosted combo box (DropDownCombo and ComboBox host the item's ComboBox).
	/// </summary>
	public enum ToolBarButtonStyle
	{
		Separator,
		Button,
		PushButton,
		DropDownCombo,
		ComboBox
	}
}
