using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Folder tree with a flat border that can select a node by its path.
	/// </summary>
	public class FolderTree : TreeView
	{
		private Color borderColor;

		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				BorderStyle = BorderStyle.FixedSingle;
			}
		}

		/// <summary>
		/// Selects the deepest node reached by following the parts of path as node texts from the top;
		/// parts with no such node (a file name at the end) are passed over.
		/// </summary>
		public void SelectPath(string path, char separator)
		{
			TreeNodeCollection nodes = Nodes;
			TreeNode found = null;
			foreach (string part in path.Split(separator))
			{
				foreach (TreeNode node in nodes)
				{
					if (node.Text == part)
					{
						found = node;
						nodes = node.Nodes;
						break;
					}
				}
			}
			if (found != null)
			{
				SelectedNode = found;
				found.EnsureVisible();
			}
		}
	}
}
