using System;
using System.Windows.Forms;
using System.Collections;
using eb;

//
// A combo box that suggests options to the user
//

namespace App.HubConnect
{
	public class HistoryComboBox : bd.ed.ComboBoxBase
	{
		//
		// The keys
		//

		private SortedList keys;
		
		private void reset() {
			keys = new SortedList();
		}

		//
		// Delay the message a bit
		//

		private System.Timers.Timer timer;
		
		private void initialize()
		{
			timer = new System.Timers.Timer(750);
			timer.Elapsed += new System.Timers.ElapsedEventHandler(expired);
			// The handler reads and sets the text, so it runs on the control's own thread.
			timer.SynchronizingObject = this;
			timer.Enabled = false;
		}
		
		//
		// Called to dispose resources
		//
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && timer != null)
				timer.Dispose();
			base.Dispose(disposing);
		}
		
		//
		// Constructors
		//

		public HistoryComboBox(bool autoSelect) : base(autoSelect)
		{
			initialize();
			reset(); 
		}

		public HistoryComboBox() 
		{
			initialize();
			reset(); 
		}

		//
		// Manipulation
		//

		public void AddItem(string s)
		{
			keys.Add(s, s);  Items.Add(s);
		}
		public void RemoveItem(string s)
		{
			keys.Remove(s);  Items.Remove(s); 	
		}
		public void Clear() 
		{
			reset(); Items.Clear(); 
		}

		public void RemoveItemAt(int idx)
		{
			keys.Remove(Items[idx]); Items.RemoveAt(idx);
		}

		public void InsertItem(int idx, string s)
		{
			Items.Insert(idx, s);  keys.Add(s, s);
		}

		public void RebuildIndex()
		{
			reset();
			IEnumerator e = Items.GetEnumerator();
			while (e.MoveNext())
			{
				keys.Add(e.Current, e.Current);
			}
		}

		//
		// Fill Items directly between these two calls; the index is rebuilt at the end
		//

		public void BeginHistoryUpdate()
		{
			BeginUpdate();
		}

		public void EndHistoryUpdate()
		{
			RebuildIndex();
			EndUpdate();
		}

		//
		// Forget the selected entry and any pending completion, keeping the text
		//

		public void ResetSelection()
		{
			timer.Stop();
			string temp = this.Text;
			SelectedIndex = -1;
			this.Text = temp;
		}

		/// <summary>
		/// Clears the typed text and the selection.
		/// </summary>
		public void uh()
		{
			ResetSelection();
			this.Text = "";
		}

		//
		// Move an item to the top, keeping at most limit items
		//
		
		public void AddRecentItem(string text, int limit)
		{
			string temp = this.Text;
			// All copies are removed before the item is reinserted at the top, and the text is
			// restored afterwards. For example, items [a, b, c] with "b" and limit 2 become [b,
			// a].
			while (Items.Contains(text))
				RemoveItem(text);
			InsertItem(0, text);
			while (Items.Count > limit)
				RemoveItemAt(limit);
			this.Text = temp;
		}

		//
		// Search for another string
		//

		private string find(string prefix)
		{
			string suggestion;
			string closestMatch = null;

			//
			// Binary search
			//
		
			int y = 2 , idx = keys.Count / y;
			while (idx < keys.Count && idx >= 0)
			{
				y *= 2;
				suggestion = (string) keys.GetByIndex(idx);
				if (suggestion.StartsWith(prefix))
				{
					closestMatch = suggestion;
					break;
				}

				if (suggestion.CompareTo(prefix) > 0)
				{
					idx -= keys.Count / y;
					if (keys.Count / y == 0)
						idx--;
				}
				else
				{
					idx += keys.Count / y;
					if (keys.Count / y == 0)
						idx++;
				}

				if (keys.Count < y / 4)
					break;
			}
	
			return closestMatch;
		}

		//
		// End the key processing
		//

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);
			// Backspace, arrow keys and Enter don't start the timer, so deleting text doesn't
			// trigger a completion.
			if (e.KeyCode != Keys.Back && e.KeyCode != Keys.Up &&
			    e.KeyCode != Keys.Down && e.KeyCode != Keys.Left &&
			    e.KeyCode != Keys.Right && e.KeyCode != Keys.Return &&
			    e.KeyCode != Keys.Enter && Text.Length > 0)
			{
				timer.Start();
			}
		}

		//
		// Called when the timer expires
		//
		
		private void expired(Object o, System.Timers.ElapsedEventArgs e)
		{
			RunAutoComplete();
		}
		
		//
		// Called when the timer expires
		//
		
		public void RunAutoComplete()
		{
			bool running = timer.Enabled;
			timer.Stop();
			// Completion runs only when the timer was pending, so a direct call with no pending
			// key press does nothing.
			if (running && Text.Length > 0)
			{
				string temp = this.Text;
				string match = find(this.Text);
				if (match != null)
				{
					Text = match;
					if (Text.Length > 0)
					{
						// The appended part is selected, so further typing replaces it: typing
						// "hol" with a match of "holiday" selects 4 characters from index 3.
						SelectionStart  = temp.Length;
						SelectionLength = Text.Length - SelectionStart;
					}
				}
			}
		}
	}
}
