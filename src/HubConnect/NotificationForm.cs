/*
 * Shows small download-complete popups stacked upward from the bottom-right corner of the primary
 * screen's working area, for files of at least 1 MiB and only when the GUIDownloadPopUps
 * preference is on. ShowDownloadPopup lazily creates the shared list of open popups and a
 * 10-second timer, and places each new form by its index in that list. Each timer tick closes the
 * oldest popup with a slide-down animation. Clicking the icon or file name opens the file, and a
 * mouse-up in the top-right corner closes that popup.
 */
namespace App.HubConnect
{
	using System;
	using System.IO;

	using System.Windows.Forms;

	/// <summary>
	/// Summary description for NotificationForm.
	/// </summary>
	public class NotificationForm : eb.PopupFormBase
	{
		/// <summary>
		/// Popups in display order: index 0 sits lowest, and each popup's index sets its vertical
		/// slot. It stays null until the first popup is shown.
		/// </summary>
		private static System.Collections.ArrayList openNotifications = null;
		/// <summary>
		/// Maps a content type name to an image list index, built on first use.
		/// </summary>
		private static System.Collections.Hashtable contentTypeIcons = null;
		private static System.Timers.Timer closeTimer;
		private string path;
		private System.Windows.Forms.PictureBox picFile;
		private System.Windows.Forms.Label lblFileName;
		private System.Windows.Forms.PictureBox pictureBox1;

		/// <summary>
		/// The same mouse-up handler is attached to the background picture, zub and the form, so
		/// the close corner responds wherever the click lands.
		/// </summary>
		private NotificationForm(ImageList imageList, string path) : base(false)
		{
			this.path = path;
			InitializeComponent();

			string filename = jk.CoreHelpers.AfterLast(path, @"\");

			// Set the bitmap from imagelist based on the passed-in type string
			picFile.Image = imageList.Images[GetIconIndex(path)];

			lblFileName.Text = filename;

			pictureBox1.MouseUp += new MouseEventHandler(Notification_MouseUp);
			zub.MouseUp += new MouseEventHandler(Notification_MouseUp);
			base.MouseUp += new MouseEventHandler(Notification_MouseUp);
		}

		private void PositionOnScreen()
		{
			int left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width;
			// Example: a working height of 1000, a form height of 64 and index 2 give top = 1000 -
			// 192 = 808.
			int top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - (this.Height * (openNotifications.IndexOf(this) + 1));
			zub.StartPosition = this.StartPosition = FormStartPosition.Manual;
			this.Left = left;
			this.Top = top;
		}

		public static int GetIconIndex(string fileName)
		{
			if (contentTypeIcons == null)
			{

				contentTypeIcons = new System.Collections.Hashtable();
				contentTypeIcons.Add("???", 2);
				contentTypeIcons.Add("Audio", 1);
				contentTypeIcons.Add("Compressed", 3);
				contentTypeIcons.Add("Document", 4);
				contentTypeIcons.Add("Application", 0);
				contentTypeIcons.Add("Picture", 6);
				contentTypeIcons.Add("Video", 5);
			}

			// Get the content type of the file
			string extensionDescription = App.Hubs.ISearchHandler.FileTypeResolver.GetTypeName(fileName);

			// Hashcode the extension and get the bitmap corresponding to the content type
			int imageIndex = 2;
			// Unlisted type names fall back to index 2, the same as "???".
			if (contentTypeIcons.ContainsKey(extensionDescription)) 
			{
				imageIndex = (int) contentTypeIcons[extensionDescription];
			}

			return imageIndex;
		}

		public static void ShowDownloadPopup(string path)
		{
			
			long fileSize = jk.CoreHelpers.FileSizeHelper.dvb(path);
			// 1048576 bytes is 1 MiB, so smaller files show nothing.
			if (fileSize < 1048576 || !App.Hubs.DirectConnectApp.Shared.Preferences.GetBool("GUIDownloadPopUps", false) ) return;
			if (openNotifications == null)
			{
				openNotifications = new System.Collections.ArrayList();
				closeTimer = new System.Timers.Timer();
				// Once created, the timer keeps firing every 10 seconds, whether or not any popups
				// are open.
				closeTimer.Enabled = true;
				closeTimer.Interval = 10000;
				closeTimer.Elapsed += new System.Timers.ElapsedEventHandler(CloseTimer_Elapsed);
				// The notices are moved and closed on the main window's thread.
				closeTimer.SynchronizingObject = AppContext.Shared.MainForm;
			}

			// A fifth popup is dropped rather than queued.
			if (openNotifications.Count < 4 )
			{
				NotificationForm notification = new NotificationForm( AppContext.Shared.MainForm.largeImages, path );
				openNotifications.Add(notification);
				notification.PositionOnScreen();

				eb.AssertHelper.gvb( notification.zub );
				eb.AssertHelper.gvb( notification );
				eb.AssertHelper.hvb( notification.zub );
				eb.AssertHelper.hvb( notification );
				notification.ivb = notification.zub.Handle; //Initialize the handle variable with the handle of the form.			
			}                
        }

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NotificationForm));
			this.picFile = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblFileName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// picFile
			// 
			this.picFile.BackColor = System.Drawing.Color.Transparent;
			this.picFile.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picFile.Location = new System.Drawing.Point(10, 22);
			this.picFile.Name = "picFile";
			this.picFile.Size = new System.Drawing.Size(32, 32);
			this.picFile.TabIndex = 4;
			this.picFile.TabStop = false;
			this.picFile.Click += new System.EventHandler(this.OpenFile_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(232, 64);
			this.pictureBox1.TabIndex = 5;
			this.pictureBox1.TabStop = false;
			// 
			// lblFileName
			// 
			this.lblFileName.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFileName.ForeColor = System.Drawing.Color.White;
			this.lblFileName.Location = new System.Drawing.Point(56, 20);
			this.lblFileName.Name = "lblFileName";
			this.lblFileName.Size = new System.Drawing.Size(168, 36);
			this.lblFileName.TabIndex = 6;
			this.lblFileName.Text = "File One.avi";
			this.lblFileName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblFileName.Click += new System.EventHandler(this.OpenFile_Click);
			// 
			// NotificationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(0)), ((System.Byte)(64)));
			this.ClientSize = new System.Drawing.Size(232, 64);
			this.Controls.Add(this.lblFileName);
			this.Controls.Add(this.picFile);
			this.Controls.Add(this.pictureBox1);
			this.Name = "NotificationForm";
			this.ShowInTaskbar = false;
			this.Text = "NotificationForm";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shrinks the popup at start by 2 pixels per step and moves it and every later popup down
		/// by the same amount, so the popups above slide into the freed slot. For example, a height
		/// of 64 takes 32 steps, a total shift of one slot. The popup is removed from the list only
		/// after the animation ends.
		/// </summary>
		private static void CloseNotification(int start)
		{
			NotificationForm notificationForm1 = (NotificationForm) openNotifications[start];

			int offset = 2;
			int height = notificationForm1.Height;
			for (int i = 0; i < height; i += offset)
			{
				notificationForm1.Height -= offset;
				
				for (int j = start; j < openNotifications.Count; j++) 
				{
					NotificationForm notificationForm2 = (NotificationForm) openNotifications[j];
					notificationForm2.Top += offset;
				}

			}
			openNotifications.Remove(notificationForm1);
			notificationForm1.Close();
		}


		private static void CloseTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Ticks with no open popups do nothing.
			if (openNotifications.Count > 0 ) 
			{
				CloseNotification(0);
			}
		}

		private void OpenFile_Click(object sender, System.EventArgs e)
		{
			App.Hubs.TransferPanel.Shared.OpenPath(path, false);
		}

		private void Notification_MouseUp(object sender, MouseEventArgs e)
		{
			// The release must land within 16 pixels of the right edge and above y = 16, measured
			// in the sender's coordinates.
			if (e.X + 16 > this.Width && e.Y - 16 < 0 )
			  CloseNotification(openNotifications.IndexOf(this));
		}
	}
}
