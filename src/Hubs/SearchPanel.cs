/*
 * Manages a set of search tabs. Each Search call opens a new tab page and, given a non-empty
 * query, runs it there. execute adds the query to the search box history, shows it on every tab,
 * locks their search state and marks the main form disconnected, sends it through
 * HubSession.SearchAll, then starts a 10-second timer. The timer's single tick unlocks all tabs
 * and restores the main form's connected state. Results and user activity are passed on to every
 * open tab.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using eb;

namespace App.Hubs
{
	public class SearchPanel : IShareProvider
	{
		static	SearchPanel				shared;
		
		private ArrayList				tabs;
		private Timer					pollTimer;
		
		public	SearchPanel()
		{
			// Each new instance replaces the shared one, so Shared returns the most recently
			// constructed panel.
			shared = this;
			
			tabs = new ArrayList();
			pollTimer = new Timer();
			pollTimer.Enabled = false;
			pollTimer.Tick += new System.EventHandler(OnPollTimerTick);
			// One request every 10 seconds
			pollTimer.Interval = 10 * 1000;
		}
		
		public void Search()
		{
			Search(null, null);
		}
		public void Search(string query)
		{
			Search(query, null);
		}

		public void Search(string query, string caption)
		{
			// A disabled main search box makes the whole call a no-op, and no tab is created.
			if(App.HubConnect.AppContext.Shared.MainForm.GetSearchBox().Enabled == false)
				return;
			
			if(query == null)
				query = "";
			if(caption == null)
				caption = "Search";

			query = query.Trim();
			caption = caption.Trim();
			
			// The caption is cut to 10 characters after trimming, e.g. "Music videos" becomes
			// "Music vide".
			if(caption.Length > 10)
				caption = caption.Substring(0, 10);

			// Create a new search tab with caption
			ISearchHandler tab = new ISearchHandler(App.HubConnect.AppContext.Shared.CreateTabPage(caption));
			tabs.Add(tab);
			
			// A null or whitespace-only query just opens an empty tab without searching.
			if(query.Length > 0)
			{
				tab.ResetFilters();
				// TTH-search?
				if(query.StartsWith("TTH:"))
					tab.SetExactMatch();
				
				tab.QueryText = query;
				tab.RunSearch();
			}
		}

		public static SearchPanel Shared
		{
			get
			{
				AssertHelper.Assert(shared != null, "No shared instance exists");
				return shared;
			}
		}
		
		public bool IsPolling
		{
			get
			{
				return pollTimer.Enabled;
			}
		}
		
		public static string SanitizeQuery(string text, string to)
		{
			AssertHelper.Assert(text != null);

			string r = "";

			char[] query = new char[] {
				'~',
				'`',
				'!',
				'@',
				'#',
				'$',
				'%',
				'^',
				'&',
				'*',
				'(',
				')',
				'_',
				'-',
				'+',
				'=',
				'|',
				'\\',
				']',
				'}',
				'[',
				'{',
				':',
				';',
				'"',
				'\'',
				',',
				'<',
				'.',
				'>',
				'/',
				'?'
			};

			// Each listed punctuation character becomes `to`, then runs of `to` are collapsed.
			// With " ", "a--b.c" becomes "a  b c", then "a b c".
			foreach(char c in text)
				if(new String(query).IndexOf(c) == -1)
					r += c;
				else
					r += to;

			while(r.IndexOf(to + to) != -1)
				r = r.Replace(to + to, to);

			return r;
		}
		
		public void SearchText(string text)
		{
			AssertHelper.Assert(text != null);
			
			// Trimming removes spaces left where edge punctuation was, e.g. "(live)" gives " live
			// " and then "live".
			Search(SanitizeQuery(text, " ").Trim());
		}
		
		public void DistributeResult(ChatMessage result)
		{
			foreach(ISearchHandler s in tabs)
				s.AddResult(result);
		}

		public void ResetTabs()
		{
			foreach(ISearchHandler s in tabs)
				s.Show();
		}

		public void ClearSearch()
		{
			IEnumerator		e = tabs.GetEnumerator();
			
			App.HubConnect.AppContext.Shared.MainForm.GetSearchBox().Text = "";
			App.HubConnect.AppContext.Shared.MainForm.GetSearchBox().ResetSelection();
			
			while(e.MoveNext())
				((ISearchHandler)e.Current).ClearQuery();
		}

		public void AddHistoryItem(App.HubConnect.HistoryComboBox comboBox, string item)
		{
			string		orig = comboBox.Text;
				
			// This keeps the item once, at the top, and the list at no more than 40 entries by
			// dropping from the end.
			while(comboBox.Items.Contains(item))
				comboBox.RemoveItem(item);
			comboBox.InsertItem(0, item);
			
			while(comboBox.Items.Count > 40)
				comboBox.RemoveItemAt(40);
				
			// The text typed before the list edits is put back.
			comboBox.Text = orig;
		}
		
		public void execute(ISearchHandler sourceTab, SearchQuery query, string target)
		{
			AssertHelper.Assert(query != null);

			AddHistoryItem(App.HubConnect.AppContext.Shared.MainForm.GetSearchBox(), query.GetQueryText());

			IEnumerator		e = tabs.GetEnumerator();
			
			App.HubConnect.AppContext.Shared.MainForm.SetConnectedState(false);
			
			while(e.MoveNext())
			{
				ISearchHandler tab = ((ISearchHandler)e.Current);
				tab.ShowQuery(sourceTab, query);

				// if from gui checkbox is unchecked, we need to lock the
				// ComboBox now
				tab.SetSearchState(false, sourceTab == tab);
			}
			
			HubSession.SearchAll(query, target);
			
			// The tabs stay locked until OnPollTimerTick runs 10 seconds later.
			pollTimer.Enabled = true;
		}

		public override void SearchResult(ChatMessage result)
		{
			DistributeResult(result);
		}


		public override void NotifyUserActivity(string user, long time)
		{
			IEnumerator		e = tabs.GetEnumerator();
			
			while(e.MoveNext())
				((ISearchHandler)e.Current).UpdateUserTime(user, time);
		}

		public void RemoveTab(ISearchHandler s)
		{
			tabs.Remove(s);
		}
		
		private void OnPollTimerTick(object sender, EventArgs ev)
		{
			// Turning the timer off first makes each execute produce exactly one tick.
			pollTimer.Enabled = false;
			
			// Unlock search comboboxes
			if(tabs != null)
				foreach(ISearchHandler s in tabs)
					s.SetSearchState(true, false);
			
			// Update FormMain
			App.HubConnect.AppContext.Shared.MainForm.SetConnectedState(App.HubConnect.SearchView.Connected);
		}

	}
}
