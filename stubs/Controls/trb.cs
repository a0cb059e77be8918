// Stand-in for the folder picker of the dialog library (trb.FolderBrowserDialog): a plain working
// replacement handing on to System.Windows.Forms.FolderBrowserDialog.
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace trb
{
	/// <summary>
	/// Asks the user for a folder.
	/// </summary>
	public class FolderBrowserDialog : Component
	{
		private readonly System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

		/// <summary>
		/// Whether the dialog offers to make a new folder.
		/// </summary>
		public bool vrb
		{
			set { dialog.ShowNewFolderButton = value; }
		}

		public DialogResult ShowDialog()
		{
			return dialog.ShowDialog();
		}

		/// <summary>
		/// The chosen folder with '\\' separators, as the picker it replaces gives it, without a
		/// trailing separator (a root keeps its own).
		/// </summary>
		public string DirectoryPath
		{
			get
			{
				string path = dialog.SelectedPath;
				if (!string.IsNullOrEmpty(path) && path != Path.GetPathRoot(path))
				{
					path = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				}
				return path == null ? null : path.Replace('/', '\\');
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				dialog.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
