namespace eb
{
	/// <summary>
	/// Handler of ChatRichTextBox.Navigate: the link's type name and its text.
	/// </summary>
	public delegate void LinkClickHandler(object sender, string type, string url);
}
