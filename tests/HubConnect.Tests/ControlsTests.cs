using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using eb;
using Xunit;

namespace HubConnect.Tests
{
	/// <summary>
	/// The program's own controls: column sorting and layout of the lists, links and emoticons in
	/// the chat history. Needs a display (Xvfb).
	/// </summary>
	public class ControlsTests : IDisposable
	{
		private class ClickableList : IColumnLayout
		{
			public void ClickColumn(int column)
			{
				OnColumnClick(new ColumnClickEventArgs(column));
			}
		}

		// Sorts column 1 by number, like the size columns of the first-commit sorters.
		private class NumberSorter : IColumnLayout.ListItemComparer
		{
			public NumberSorter(IColumnLayout layout) : base(layout)
			{
			}

			protected override int CompareItems(object a, object b)
			{
				if (SortColumn == 1)
					return CompareNumbers(long.Parse(((ListViewItem)a).SubItems[1].Text), long.Parse(((ListViewItem)b).SubItems[1].Text));
				return CompareText(a, b);
			}
		}

		private class ClickableChat : ChatRichTextBox
		{
			public void ClickAt(int charIndex)
			{
				Point at = GetPositionFromCharIndex(charIndex);
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, at.X + 2, at.Y + 2, 0));
			}
		}

		private readonly Form form = new Form();

		public ControlsTests()
		{
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(0, 0);
			form.Size = new Size(500, 300);
		}

		public void Dispose()
		{
			form.Close();
			form.Dispose();
		}

		private void ShowForm()
		{
			form.Show();
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		private static IColumnLayout NewList(IColumnLayout list)
		{
			list.Columns.Add("Name", 80);
			list.Columns.Add("Size", 60);
			list.Columns.Add("Path", 100);
			return list;
		}

		private static string Names(ListView list)
		{
			string names = "";
			foreach (ListViewItem item in list.Items)
				names += item.Text;
			return names;
		}

		[Fact]
		public void ColumnClickSortsByThatColumnAndSecondClickReverses()
		{
			ClickableList list = (ClickableList)NewList(new ClickableList());
			list.Items.Add(new ListViewItem(new string[] { "b", "9", "x" }));
			list.Items.Add(new ListViewItem(new string[] { "a", "10", "y" }));
			list.Items.Add(new ListViewItem(new string[] { "c", "2", "z" }));
			form.Controls.Add(list);
			ShowForm();
			list.ItemComparer = new NumberSorter(list);

			list.ClickColumn(1);
			Assert.Equal("cba", Names(list));
			list.ClickColumn(1);
			Assert.Equal("abc", Names(list));
			list.ClickColumn(0);
			Assert.Equal("abc", Names(list));
			list.ClickColumn(0);
			Assert.Equal("cba", Names(list));
		}

		[Fact]
		public void LayoutStringGivesBackWidthsAndOrder()
		{
			IColumnLayout from = NewList(new IColumnLayout());
			IColumnLayout to = NewList(new IColumnLayout());
			form.Controls.Add(from);
			form.Controls.Add(to);
			ShowForm();
			from.Columns[0].Width = 41;
			from.Columns[1].Width = 52;
			from.Columns[2].Width = 63;
			from.Columns[2].DisplayIndex = 0;
			int saves = 0;
			to.OnRefresh += delegate { saves++; };

			to.ApplySerialized(from.Serialize());

			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(from.Columns[i].Width, to.Columns[i].Width);
				Assert.Equal(from.Columns[i].DisplayIndex, to.Columns[i].DisplayIndex);
			}
			Assert.Equal(new int[] { 1, 2, 0 }, new int[] { to.Columns[0].DisplayIndex, to.Columns[1].DisplayIndex, to.Columns[2].DisplayIndex });
			// Applying a stored layout is not a change by the user, so nothing is saved again.
			Assert.Equal(0, saves);
		}

		[Fact]
		public void ClickOnLinkRaisesNavigateWithItsTypeAndText()
		{
			ClickableChat chat = new ClickableChat();
			chat.Size = new Size(400, 200);
			chat.ReadOnly = true;
			chat.AddTypedLink(new ChatRichTextBox.ChatLinkStyle("dcuser", new System.Text.RegularExpressions.Regex(@"^<.*>$"), new Font("Tahoma", 8)));
			form.Controls.Add(chat);
			ShowForm();
			ArrayList clicks = new ArrayList();
			chat.Navigate += delegate(object sender, string type, string url) { clicks.Add(type + " " + url); };
			chat.AppendChatLine("<bob> join dchub://127.0.0.1:411 now\r\n");
			string text = chat.Text;

			chat.ClickAt(text.IndexOf("bob"));
			chat.ClickAt(text.IndexOf("join"));
			chat.ClickAt(text.IndexOf("127"));

			Assert.Equal(new object[] { "dcuser <bob>", "dchub dchub://127.0.0.1:411" }, clicks.ToArray());
		}

		[Fact]
		public void EmoticonCodeIsReplacedByItsImage()
		{
			Bitmap smile = new Bitmap(12, 12);
			using (Graphics g = Graphics.FromImage(smile))
				g.Clear(Color.Red);
			ChatRichTextBox chat = new ChatRichTextBox();
			chat.Size = new Size(400, 200);
			chat.ReadOnly = true;
			Hashtable icons = new Hashtable();
			icons[":)"] = smile;
			chat.IconCollection = icons;
			form.Controls.Add(chat);
			ShowForm();

			chat.AppendChatLine("hi :) there\r\n");
			ShowForm();

			Assert.DoesNotContain(":)", chat.Text);
			Assert.StartsWith("hi ", chat.Text);
			Assert.Contains(" there", chat.Text);
			Point at = chat.PointToScreen(chat.GetPositionFromCharIndex(3));
			Bitmap shot = new Bitmap(1, 1);
			using (Graphics g = Graphics.FromImage(shot))
				g.CopyFromScreen(at.X + 4, at.Y + 4, 0, 0, new Size(1, 1));
			Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(0, 0).ToArgb());
		}
	}
}
