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

		private static byte[] Content(int length, int seed)
		{
			byte[] data = new byte[length];
			new Random(seed).NextBytes(data);
			return data;
		}

		private static Hashtable Files(params object[] pairs)
		{
			Hashtable files = new Hashtable();
			for (int i = 0; i < pairs.Length; i += 2)
				files[pairs[i]] = pairs[i + 1];
			return files;
		}

		/// <summary>A finished download of name in the history list (found by its path: under Mono
		/// the engine's paths have no backslash, so the list's file name is the whole path).</summary>
		private TransferPanel.HistoryItem Finished(string name)
		{
			foreach (TransferPanel.HistoryItem item in f.Main.historyList.Items)
				if (item.LocalPath.Replace('\\', '/').EndsWith("/" + name) && item.Download)
					return item;
			return null;
		}

		// Job 7: the search box opens a search tab that lists another user's matching file, keeps
		// the query in the history, and downloads the chosen result. We search passively: in one
		// process every HubClient shares the UDP search port, so the other party would take an
		// active search from 127.0.0.1 for its own.
		[Fact]
		public void SearchListsResultsKeepsHistoryAndDownloads()
		{
			f.Run(() =>
			{
				f.Session();
				f.App.SetPassiveMode(true);
				byte[] tune = Content(3000, 1);
				f.MakePeer("dave", Files(Path.Combine("songs", "tune.mp3"), tune, "notes.txt", Content(10, 2)));
				f.PumpUntil(() => f.Main.GetSearchBox().Enabled, 15);
				f.Main.GetSearchBox().Text = "tune";
				f.Click("OnSearchButtonClick");
				SearchView view = JobTests.FindView<SearchView>(v => true);
				f.PumpUntil(() => view.ResultsList.Items.Count > 0, 15);
				ISearchHandler.FileTypeResolver result = (ISearchHandler.FileTypeResolver) view.ResultsList.Items[0];
				Assert.Equal("dave", result.RemoteUser);
				Assert.Equal("tune.mp3", result.FileName);
				Assert.Equal(1, view.ResultsList.Items.Count);
				Assert.True(f.Main.GetSearchBox().Items.Contains("tune"));

				result.Selected = true;
				Call(view, "Download_Click", view, EventArgs.Empty);
				f.PumpUntil(() => Finished("tune.mp3") != null, 30);
				Assert.Equal(tune, File.ReadAllBytes(Finished("tune.mp3").LocalPath.Replace('\\', Path.DirectorySeparatorChar)));
				f.DropPeers();
				f.App.SetPassiveMode(false);
			});
		}
	}
}
