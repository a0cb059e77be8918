/*
 * Shows a small popup that samples the process's CPU use, working-set memory and upload and
 * download rates on a 6-second timer and draws one of them as a bar graph. Clicks on fixed button
 * rectangles in the background image choose which series the graph shows, and the selection is
 * painted beneath that image. Hovering over a bar, or each new sample, refreshes a one-line status
 * text. The status text is drawn glyph by glyph from bitmap font resources that are loaded on
 * first use.
 */
namespace App.Statistics.Forms {
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Reflection;
	using System.Media;
	using App.Hubs;

	/// <summary>
	/// Small popup window graphing CPU, memory and transfer rates.
	/// </summary>
	public class StatsWindow : eb.PopupFormBase {
		/// <summary>
		/// Raises BackgroundPainted after the base background paint, with a null sender, so
		/// PaintSelection draws the button highlight before the image and the Paint handlers.
		/// </summary>
		private class BackgroundPictureBox : PictureBox {
			public event PaintEventHandler BackgroundPainted;
			public BackgroundPictureBox() : base() {
			}
			protected override void OnPaintBackground(PaintEventArgs e) {
				base.OnPaintBackground(e);
				if (BackgroundPainted != null) {
					BackgroundPainted(null, e);
				}
			}
		}

		private class BarGraph : Control {
			private float[] values = new float[21];

			public BarGraph() : base() {
			}

			public float[] Values {
				get {
					return values;
				}
				set {
					values = value;
				}
			}

			/// <summary>
			/// Each input value is clamped to 0..1 and scaled to the control height, so a value of
			/// 0.5 on a 77-pixel graph gives a 38-pixel bar. Bars are 5 px wide with a 3 px gap.
			/// </summary>
			protected override void OnPaint(PaintEventArgs pe) {
				Graphics g = pe.Graphics;
				Pen pen = new Pen(Color.White);
				SolidBrush brush = new SolidBrush(Color.FromArgb(1, 106, 225));

				int p = 3; //Space between columns.
				int width = 5; //Column Width.
				int left = p;
				int bottom = this.Height + p;
				for (int i = 0; i < values.Length; i++) {
					//Try not to go out of bounds.
					float f = Math.Max(Math.Min(values[i], 1), 0);
					//Calculate height based on f.
					int height = (int)(f * this.Height);
					g.DrawRectangle(pen, left, bottom - height, width, bottom);
					g.FillRectangle(brush, left + 1, bottom - height + 1, width - 1, bottom - 1);
					left += width + p;
				}
				pen.Dispose();
				brush.Dispose();
			}
			/// <summary>
			/// Uses the same 8-pixel pitch as OnPaint, so x = 20 gives bar 2. Callers check that
			/// the result is in range.
			/// </summary>
			public int GetBarIndex(int x) {
				int p=3;
				int width=5;
				int ret=x /(p + width);
				return ret;
			}
		}

		private StatsWindow.BarGraph graph;
		private Timer refreshTimer;

		private Rectangle GraphBounds {
			get {
				return new Rectangle(graph.Location, graph.Size);
			}
			// Resizing reallocates every sample array to one slot per 8 pixels of width, so a
			// width of 173 gives 21 slots. Any array held by graph.Values must be reassigned
			// afterwards.
			set {
				graph.Location = value.Location;
				graph.Size = value.Size;
				memory = new float[graph.Size.Width / 8];
				cpu=new float[graph.Size.Width / 8];
				uploadScaled=new float[graph.Size.Width / 8];
				downloadScaled=new float[graph.Size.Width / 8];
				upload=new float[graph.Size.Width / 8];
				download=new float[graph.Size.Width / 8];
			}
		}
		private Rectangle CpuButton {
			get {
				return new Rectangle(6, 18, 39, 22);
			}
		}
		private Rectangle MemoryButton {
get {
				return new Rectangle(6, 40, 39, 22);
			}
		}
		private Rectangle DownloadButton {
			get {
				return new Rectangle(6, 62, 39, 22);
			}
		}
		private Rectangle UploadButton {
			get {
				return new Rectangle(6, 84, 39, 22);
			}
		}
		private Rectangle CloseButton {
			get {
				return new Rectangle(this.Width - 16, 0, 16, 16);
			}
		}
		private Rectangle selectedButton;

		private Rectangle SelectedButton {
			get {
				return this.selectedButton;
			}
			// Re-renders the status for index 20, the newest slot of a 21-slot series, and
			// repaints the background so the highlight moves. graph.Values must already point at
			// the matching series.
			set {
				selectedButton = value;
				UpdateStatus(20);
				picBackGround.Invalidate();
			}
		}

		private Rectangle StatusBounds {
			get {
				return new Rectangle(52, 96, 173, 9);
			}
		}

		private System.ComponentModel.IContainer components = null;
		private float[] memory = new float[21];
		private float[] cpu=new float[21];
		private float[] uploadScaled=new float[1];
		private float[] downloadScaled=new float[1];
		private float[] upload=new float[1];
		private float[] download=new float[1];
		private long lastProcessorTime = 0;
		private long lastSampleTime = 0;
		private float uploadScale = 4096;
		private float downloadScale = 4096;
		private string status = "";


		private StatsWindow.BackgroundPictureBox picBackGround;

		public StatsWindow():base(true) {
			InitializeComponent();

			this.graph = new StatsWindow.BarGraph();
			this.Controls.Add(graph);
			// Must come before graph.Values is assigned, because this setter replaces the arrays.
			this.GraphBounds = new Rectangle(new Point(52, 19), new Size(173, 77));
			this.graph.BringToFront();

			if (!DesignMode) {
				this.cyb(this.zub);
				this.cyb(this.picBackGround);
			}

			this.picBackGround.Image = LoadBitmap(GetType(), "DCGui.GUI.Forms.NewStatWindow.png");
			picBackGround.Paint += new PaintEventHandler(this.PaintStatus);
			picBackGround.BackgroundPainted += new PaintEventHandler(this.PaintSelection);
			picBackGround.MouseUp += new MouseEventHandler(Form_MouseUp);
			this.zub.MouseUp += new MouseEventHandler(Form_MouseUp);

			this.graph.Values = downloadScaled;
			SelectedButton = DownloadButton;

			refreshTimer = new Timer();
			refreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
			refreshTimer.Interval = 6000;
			refreshTimer.Enabled = true;

			// Add the context menu.
			this.ContextMenu = new ContextMenu(new MenuItem[] {
				new MenuItem("Always On Top", new EventHandler(AlwaysOnTop_Click)) });
			picBackGround.ContextMenu = this.ContextMenu;
			this.zub.ContextMenu = this.ContextMenu;
			this.ContextMenu.Popup+=new EventHandler(ContextMenu_Popup);
			TopMost = DirectConnectApp.Shared.Preferences.GetBool("GUIStatsOnTop", false);
			this.zub.TopMost=this.TopMost;

			graph.MouseMove += new MouseEventHandler(Graph_MouseMove);
		}
		private void Graph_MouseMove(object sender,MouseEventArgs e) {
			int idx=graph.GetBarIndex(e.X);
			UpdateStatus(idx);
		}
		/// <summary>
		/// Memory values are fractions of 128 MiB, so they are multiplied back to bytes. Transfer
		/// modes read the unscaled arrays rather than graph.Values. CPU shows the raw ratio times
		/// 100, which can exceed the graph's clamped height.
		/// </summary>
		private void UpdateStatus(int idx) {
			if (SelectedButton.Equals(CpuButton)) {
				if (idx >= 0 && idx < graph.Values.Length) {
					Status=""+(int)(100*graph.Values[idx])+"% CPU Utilization";
				}
			} else if (SelectedButton.Equals(MemoryButton)) {
				if (idx >= 0 && idx < graph.Values.Length) {
					Status=jk.CoreHelpers.FormatSize((long)(graph.Values[idx]*134217728))+" of Memory Used";
				}
			} else if (SelectedButton.Equals(DownloadButton)) {
				if (idx >= 0 && idx < download.Length) {
					Status=""+""+jk.CoreHelpers.jyb((int)download[idx])+" Downloading";
				}
			} else if (SelectedButton.Equals(UploadButton)) {
				if (idx >= 0 && idx < upload.Length) {
					Status=""+""+jk.CoreHelpers.jyb((int)upload[idx])+" Uploading";
				}
			}
		}
		private string Status {
			get {
				return status;
			}
			// Invalidates only when the text changes, so repeated hovers over the same bar cause
			// no repaint.
			set {
				if (!value.Equals(status)) {
					status = value;
					picBackGround.Invalidate();
				}
			}
		}
		/// <summary>
		/// Starts from the first element, so the array must not be empty.
		/// </summary>
		private float max(float[] array) {
			float ret=array[0];
			foreach (float e in array) {
				float f=(float)e;
				if (f > ret) {
					ret = f;
				}
			}
			return ret;
		}
		private void ContextMenu_Popup(object sender,EventArgs e) {
			((Menu)(this.ContextMenu)).MenuItems[0].Checked=this.TopMost;
		}
		private void AlwaysOnTop_Click(object sender,EventArgs e) {
			this.TopMost=!this.TopMost;
			this.zub.TopMost=this.TopMost;
			// The choice is stored in the preferences so the constructor restores it next time.
			DirectConnectApp.Shared.Preferences.SetBool("GUIStatsOnTop", this.TopMost);
		}
		private void RefreshTimer_Tick(object sender, EventArgs e) {
			// Each graph holds a history of values: CPU Utilization, 
			// Memory Consumption, Download Speed and Upload Speed.
			
			eb.AssertHelper.kyb(cpu);
			eb.AssertHelper.kyb(memory);
			eb.AssertHelper.kyb(upload);
			eb.AssertHelper.kyb(download);
			Process p = Process.GetCurrentProcess();

			long newTotalProcessorTime=p.TotalProcessorTime.Ticks;
			long now=DateTime.Now.Ticks;
			// CPU ticks used divided by wall-clock ticks elapsed. For example, 150 ms of CPU over
			// 6000 ms gives 0.025, shown as 2%. On the first tick lastSampleTime is 0, so the
			// ratio is tiny.
			cpu[cpu.Length-1]=(float)(newTotalProcessorTime-lastProcessorTime)/(float)(now-lastSampleTime);
			lastProcessorTime=newTotalProcessorTime;
			lastSampleTime=now;

			// A 64 MiB working set gives 0.5, a half-height bar.
			memory[memory.Length - 1] = p.WorkingSet/134217728f;
			p.Dispose();
			upload[upload.Length - 1] = DirectConnectApp.Shared.DownloadQueue.nyb();
			download[download.Length - 1] = DirectConnectApp.Shared.DownloadQueue.oyb();

			// Scale the transfer rates relative to their full scale.
			Scale(uploadScaled, upload, ref uploadScale);
			Scale(downloadScaled, download, ref downloadScale);

			graph.Invalidate();

			UpdateStatus(20);
		}
		/// <summary>
		/// Doubles the full scale at most ten times while the largest sample exceeds it, and never
		/// shrinks it. With a maximum of 10000 and a scale of 4096, the scale becomes 8192, then
		/// 16384, and 10000 is drawn as about 0.61.
		/// </summary>
		private void Scale(float[] rel, float[] abs, ref float scale) {
			float d = max(abs);
			for (int i = 0; i < 10; i++) {
				if (d > scale) {
					scale = scale * 2;
				}
			}
			for (int i = 0; i < abs.Length; i++) {
				rel[i] = abs[i]/scale;
			}
		}
		/// <summary>
		/// Handlers are attached to more than one control, so the point is mapped through screen
		/// coordinates into this form's client space.
		/// </summary>
		private Point ToFormPoint(Control c, int x, int y) {
			return this.PointToClient(c.PointToScreen(new Point(x, y)));
		}
		/// <summary>
		/// Each button test is independent. graph.Values is set before SelectedButton because the
		/// setter's status update reads it.
		/// </summary>
		private void Form_MouseUp(object sender, MouseEventArgs e) {
			Control c = (Control)sender;
			Point p = ToFormPoint(c, e.X, e.Y);
			// Closes the form when the top-right 16×16 corner is clicked.
			if (CloseButton.Contains(p)) {
				this.Close();
			}
			if (CpuButton.Contains(p)) {
				graph.Values = cpu;
				SelectedButton = CpuButton;
			}
			if (MemoryButton.Contains(p)) {
				graph.Values = memory;
				SelectedButton = MemoryButton;
			}
			if (DownloadButton.Contains(p)) {
				graph.Values = downloadScaled;
				SelectedButton = DownloadButton;
			}
			if (UploadButton.Contains(p)) {
				graph.Values = uploadScaled;
				SelectedButton = UploadButton;
			}
			graph.Invalidate();
		}

		protected void PaintSelection(object sender, PaintEventArgs e) {
			SolidBrush aBrush = new SolidBrush(Color.Black);
			e.Graphics.FillRectangle(aBrush, SelectedButton);
			e.Graphics.DrawRectangle(Pens.White, SelectedButton);
			aBrush.Dispose();
		}

		protected void PaintStatus(object sender, PaintEventArgs e) {
			// Offset by 2 px inside the status strip.
			this.DrawText(e.Graphics, this.Status, FontBitmaps, StatusBounds.X + 2, StatusBounds.Y + 2);
		}

		/// <summary>
		/// Also disposes the timer and any font bitmaps that were loaded lazily.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {

					components.Dispose();
				}
				refreshTimer.Dispose();
				if (fontBitmaps != null) {
					for (int i = 0; i < fontBitmaps.Length; i++) {
						fontBitmaps[i].Dispose();
						fontBitmaps[i] = null;
					}
					fontBitmaps = null;
				}
			}
			base.Dispose(disposing);
		}

		private Bitmap[] fontBitmaps = null;

		private Bitmap[] FontBitmaps {
			get {
				if (fontBitmaps == null) {
					fontBitmaps = LoadFont();
				}
				return fontBitmaps;
			}
		}

		/// <summary>
		/// The order sets the glyph indices DrawText relies on: A–Z are 0–25, digits are 26–35, '%'
		/// is 36 and '.' is 37.
		/// </summary>
		private Bitmap[] LoadFont() {
			ArrayList b = new ArrayList();
			for (char i = 'A'; i <= 'Z'; i++) {
				b.Add(LoadBitmap(GetType(), "DCGui.GUI.Mini7." + i + ".png"));
			}
			for (char i = '0'; i <= '9'; i++) {
				b.Add(LoadBitmap(GetType(), "DCGui.GUI.Mini7." + i + ".png"));
			}
			b.Add(LoadBitmap(GetType(), "DCGui.GUI.Mini7.%.png"));
			b.Add(LoadBitmap(GetType(), "DCGui.GUI.Mini7...png"));
			return (Bitmap[])b.ToArray(typeof(Bitmap));
		}

		/// <summary>
		/// Reads an embedded resource from the assembly that declares t.
		/// </summary>
		protected static Bitmap LoadBitmap(Type t, string path) {
			Assembly a = Assembly.GetAssembly(t);
			Stream s = a.GetManifestResourceStream(path);
			Bitmap bmp = new Bitmap(s);
			return bmp;
		}

		/// <summary>
		/// Byte difference of the two characters, so 'C' and 'A' give 2.
		/// </summary>
		private byte CharOffset(char c, char d) {
			byte b = (byte)c;
			byte f = (byte)d;
			return (byte)(b - f);
		}
		/// <summary>
		/// Text is upper-cased, so lowercase letters use the same glyphs. Each glyph advances x by
		/// its width minus 1, overlapping by one pixel. Characters without a glyph, such as spaces,
		/// advance 4 px. Any exception stops drawing for the rest of the string without reporting
		/// it.
		/// </summary>
		private void DrawText(Graphics g, string text, Bitmap[] font, int x, int y) {
			try {
				char[] chars = text.ToUpper().ToCharArray();
				for (int i = 0; i < chars.Length; i++) {
					int idx = -1;
					if (chars[i] >= 'A' && chars[i] <= 'Z') {
						idx = CharOffset(chars[i], 'A');
					} else if (chars[i] == '%') {
						idx = 36;
					} else if (chars[i] == '.') {
						idx = 37;
					} else if (chars[i] >= '0' && chars[i] <= '9') {
						idx = 26 + CharOffset(chars[i], '0');
					}
					if (idx != -1 && font[idx] != null) {
						g.DrawImage(font[idx], x, y,
							font[idx].Width, font[idx].Height);
						x += font[idx].Width - 1;
					} else {
						x += 4;
					}
				}
			} catch (Exception) {
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.picBackGround = new StatsWindow.BackgroundPictureBox();
			this.SuspendLayout();
			// 
			// picBackGround
			// 
			this.picBackGround.Location = new Point (0, 0);
			this.picBackGround.Name = "picBackGround";
			this.picBackGround.Size = new Size(232, 116);
			this.picBackGround.TabIndex = 0;
			this.picBackGround.TabStop = false;
			// 
			// DirectConnectStatsForm
			// 
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(232, 113);
			this.Controls.Add(this.picBackGround);
			this.Name = "DirectConnectStatsForm";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
