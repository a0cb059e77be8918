using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using App.HubConnect;
using App.Hubs;
using eb;
using jk;
using Xunit;
using AppContext = App.HubConnect.AppContext;
using static HubConnect.Tests.AppFixture;

namespace HubConnect.Tests
{
	/// <summary>
	/// The jobs with a second party on the hub: search, browse, transfers both ways, queue import
	/// and sharing.
	/// </summary>
	[Collection("App")]
	public class PeerJobTests
	{
		private readonly AppFixture f;

		public PeerJobTests(AppFixture fixture)
		{
			f = fixture;
		}

		/// <summary>A finished download of name in the history list.</summary>
		private TransferPanel.HistoryItem Finished(string name)
		{
			foreach (TransferPanel.HistoryItem item in f.Main.historyList.Items)
				if (item.FileName == name && item.Download)
					return item;
			return null;
		}

		// Job 7: a new search tab starts with the saved filters; with the type filter set it lists
		// another user's matching audio file (not the text file), keeps the query in the history,
		// and downloads the chosen result; a folder search lists the user's folder,
		// which opens for browsing. We search passively: in one process every HubClient
		// shares the UDP search port, so the other party would take an active search from
		// 127.0.0.1 for its own.
		[Fact]
		public void SearchListsResultsKeepsHistoryAndDownloads()
		{
			f.Run(() =>
			{
				f.Session();
				f.App.SetPassiveMode(true);
				try
				{
					Search();
				}
				finally
				{
					f.App.SetPassiveMode(false);
				}
			});
		}

		private void Search()
		{
			byte[] tune = PeerSetup.Content(3000, 1);
			f.MakePeer("dave", PeerSetup.Files(Path.Combine("songs", "tune.mp3"), tune, "tune-notes.txt", PeerSetup.Content(10, 2)));
			f.App.Preferences.SetBool("GUISearchCHKSize.checked", false);
			f.App.Preferences.SetBool("GUISearchCHKType.checked", false);
			SearchView view = JobTests.OpenSearch(f);
			// The tab starts with the filters as saved (here none).
			Assert.False(view.SizeCheckBox.Checked);
			Assert.False(view.TypeCheckBox.Checked);
			view.SearchBox.Text = "tune";
			view.TypeCheckBox.Checked = true;
			view.TypeCombo.Text = "Audio";
			Call(view, "SearchButton_Click", view, EventArgs.Empty);
			f.PumpUntil(() => view.ResultsList.Items.Count > 0, 15);
			f.Pump(1);
			ISearchHandler.FileTypeResolver result = (ISearchHandler.FileTypeResolver) view.ResultsList.Items[0];
			Assert.Equal("dave", result.RemoteUser);
			Assert.Equal("tune.mp3", result.FileName);
			Assert.Equal(1, view.ResultsList.Items.Count);
			Assert.True(f.Main.GetSearchBox().Items.Contains("tune"));

			result.Selected = true;
			Call(view, "Download_Click", view, EventArgs.Empty);
			f.PumpUntil(() => Finished("tune.mp3") != null, 30);
			Assert.Equal(tune, File.ReadAllBytes(Finished("tune.mp3").LocalPath.Replace('\\', Path.DirectorySeparatorChar)));

			f.PumpUntil(() => !view.SearchButton.nh(), 15);
			view.SearchBox.Text = "songs";
			view.TypeCombo.Text = "Folder";
			Call(view, "SearchButton_Click", view, EventArgs.Empty);
			f.PumpUntil(() => view.ResultsList.Items.Count > 0, 15);
			result = (ISearchHandler.FileTypeResolver) view.ResultsList.Items[0];
			Assert.True(result.Directory);
			Assert.Equal("songs", result.FileName);
			result.Selected = true;
			Call(view, "Download_Click", view, EventArgs.Empty);
			BrowseView list = null;
			f.PumpUntil(() => (list = JobTests.FindView<BrowseView>(v => v.RemoteUser == "dave")) != null, 20);
			AppContext.Shared.CloseView(list);
			f.DropPeers();
		}

		/// <summary>Our own shared folder "Mine" holding the given files, applied as the
		/// preferences' OK applies edited shares.</summary>
		private string ShareFolder(Hashtable files)
		{
			string folder = Path.Combine(f.Temp, "mine");
			Directory.CreateDirectory(folder);
			foreach (DictionaryEntry file in files)
				File.WriteAllBytes(Path.Combine(folder, (string) file.Key), (byte[]) file.Value);
			Hashtable dirs = new Hashtable(f.App.Transfers);
			dirs["Mine"] = folder;
			f.App.ApplySettings(dirs);
			return folder;
		}

		// Job 8: browsing a user asks for the file list and shows its folder tree; a search in it
		// finds a file; a folder chosen in the tree is queued whole and arrives.
		[Fact]
		public void BrowseShowsTreeFindsAndDownloadsFolder()
		{
			f.Run(() =>
			{
				HubSession session = f.Session();
				byte[] a = PeerSetup.Content(500, 3);
				f.MakePeer("gina", PeerSetup.Files(Path.Combine("music", "a.mp3"), a, Path.Combine("music", "b.mp3"), PeerSetup.Content(600, 4), Path.Combine("doc", "readme.txt"), PeerSetup.Content(20, 5)));
				HubView hub = View(session);
				AppContext.Shared.FocusWindow(hub);
				Assert.True(session.SelectUser("gina"));
				hub.BrowseFiles();
				BrowseView view = null;
				f.PumpUntil(() => (view = JobTests.FindView<BrowseView>(v => v.RemoteUser == "gina")) != null, 20);

				ArrayList folders = new ArrayList();
				foreach (TreeNode top in view.folderTree.Nodes)
				{
					folders.Add(top.Text);
					foreach (TreeNode node in top.Nodes)
						folders.Add(node.Text);
				}
				Assert.Contains("music", folders.ToArray());
				Assert.Contains("doc", folders.ToArray());

				view.searchBox.Text = "readme";
				Call(view, "OnSearchClick", view, EventArgs.Empty);
				Assert.Equal("readme.txt", view.fileList.SelectedItems[0].Text);

				view.folderTree.SelectPath(Path.Combine("Share", "music").Replace('/', '\\'), '\\');
				Assert.Equal("music", view.folderTree.SelectedNode.Text);
				Call(view, "OnFolderSelected", view, new TreeViewEventArgs(view.folderTree.SelectedNode));
				Call(view, "OnDownloadClick", view, EventArgs.Empty);
				f.PumpUntil(() => Finished("a.mp3") != null && Finished("b.mp3") != null, 30);
				Assert.Equal(a, File.ReadAllBytes(Finished("a.mp3").LocalPath.Replace('\\', Path.DirectorySeparatorChar)));
				AppContext.Shared.CloseView(view);
				f.DropPeers();
			});
		}

		// Job 9: a user downloads one of our shared files (the upload shows in the history, where
		// Delete removes the file); the queue of a user who is away keeps the order set from the
		// Move menu and loses the entry removed from the menu; a paused queue waits until resumed.
		[Fact]
		public void UploadToPeerAndQueueOrderAndRemove()
		{
			f.Run(() =>
			{
				f.Session();
				byte[] song = PeerSetup.Content(4000, 6);
				string folder = ShareFolder(PeerSetup.Files("song.bin", song));
				AppFixture.Peer hank = f.MakePeer("hank", new Hashtable());
				hank.Engine.QueueDownload("Mine\\song.bin", Nick, song.Length, hank.Downloads + "song.bin", null, null);
				f.PumpUntil(() => hank.Listener.Finished.Count > 0, 30);
				TransferPanel.HistoryItem sent = null;
				f.PumpUntil(() =>
				{
					foreach (TransferPanel.HistoryItem item in f.Main.historyList.Items)
						if (!item.Download && item.RemoteUser == "hank")
							sent = item;
					return sent != null;
				}, 10);
				Assert.Equal(song, File.ReadAllBytes(((TransferFile) hank.Listener.Finished[0]).GetLocalPath().Replace('\\', Path.DirectorySeparatorChar)));
				f.DropPeers();
				// Delete in the history deletes the file of the finished transfer and its line.
				f.FocusList(f.Main.historyList);
				f.Main.historyList.SelectedItems.Clear();
				sent.Selected = true;
				f.Click("OnSharedActionKfc");
				Assert.False(File.Exists(Path.Combine(folder, "song.bin")));
				Assert.False(f.Main.historyList.Items.Contains(sent));

				foreach (string name in new string[] { "one", "two", "three" })
					f.App.DownloadQueue.QueueDownload("x\\" + name, "ivan", 10, f.Downloads + name, null, null);
				f.FocusList(f.Main.queueList);
				foreach (ListViewItem user in f.Main.queueUsersList.Items)
					user.Selected = user.Text == "ivan";
				TransferPanel.Shared.RefreshQueueList();
				f.Main.queueList.Items[2].Selected = true;
				f.Click("OnMoveToTopClicked");
				Assert.Equal("x\\three", ((TransferPanel.QueueItem) f.Main.queueList.Items[0]).RemotePath);
				TransferPanel.Shared.RefreshQueueList();
				Assert.Equal("x\\three", ((TransferPanel.QueueItem) f.Main.queueList.Items[0]).RemotePath);

				f.Main.queueList.SelectedItems.Clear();
				f.Main.queueList.Items[1].Selected = true;
				f.Click("OnSharedActionZec");
				Assert.Equal(2, f.Main.queueList.Items.Count);
				foreach (TransferPanel.QueueItem item in f.Main.queueList.Items)
					Assert.NotEqual("x\\one", item.RemotePath);
				f.Main.queueList.Items[0].Selected = f.Main.queueList.Items[1].Selected = true;
				f.Click("OnSharedActionZec");

				// Pause: a paused user's queue waits while the user is online; Resume lets it run.
				byte[] tape = PeerSetup.Content(2000, 9);
				f.App.DownloadQueue.QueueDownload("Share\\tape.bin", "pia", tape.Length, f.Downloads + "tape.bin", null, null);
				f.FocusList(f.Main.queueUsersList);
				foreach (ListViewItem user in f.Main.queueUsersList.Items)
					user.Selected = user.Text == "pia";
				f.Click("OnSharedActionWec");
				f.MakePeer("pia", PeerSetup.Files("tape.bin", tape));
				f.Pump(3);
				Assert.Null(Finished("tape.bin"));
				f.FocusList(f.Main.queueUsersList);
				f.Click("OnSharedActionUec");
				f.PumpUntil(() => Finished("tape.bin") != null, 30);
				f.DropPeers();
			});
		}

		// Job 11: a file added to a shared folder is offered after Refresh Share: a (passive)
		// user's search finds it through the hub, and the file list the user receives holds it.
		[Fact]
		public void SharedFolderRefreshAnswersSearchesAndFileList()
		{
			f.Run(() =>
			{
				f.Session();
				string folder = ShareFolder(new Hashtable());
				AppFixture.Peer leo = f.MakePeer("leo", new Hashtable(), true);
				File.WriteAllBytes(Path.Combine(folder, "fresh-report.pdf"), PeerSetup.Content(700, 7));
				f.Click("OnRefreshShareClicked");
				f.Pump(1);
				leo.Hub.fvc(new SearchQuery("fresh report"));
				f.PumpUntil(() => leo.Events.Results.Count > 0, 15);
				ChatMessage result = (ChatMessage) leo.Events.Results[0];
				Assert.Equal(Nick, result.getField(0));
				Assert.Equal("Mine\\fresh-report.pdf", result.getField(1));
				Assert.Equal("700", result.getField(2));

				leo.Hub.dvc(Nick);
				BrowseView list = null;
				f.PumpUntil(() => (list = JobTests.FindView<BrowseView>(v => v.RemoteUser == Nick)) != null, 20);
				list.searchBox.Text = "fresh";
				Call(list, "OnSearchClick", list, EventArgs.Empty);
				Assert.Equal("fresh-report.pdf", list.fileList.SelectedItems[0].Text);
				AppContext.Shared.CloseView(list);
				f.DropPeers();
			});
		}
	}
}
