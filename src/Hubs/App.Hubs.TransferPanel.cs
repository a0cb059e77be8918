/*
 * Runs a transfer window made of five list views: user rows, the selected user's queue, two
 * progress lists and a history list. Engine callbacks (OnTransferAdded, OnTransferRemoved,
 * RefreshUserStatus) keep a per-user table of UserQueue lists and the user rows in step with each
 * other, while RefreshTransfers repaints both progress lists from the engine's current transfer
 * list. Most query and command methods first ask GetFocusedList which view has focus, then act on
 * that view's selection and pass changes to the engine reached through Engine. Nested classes
 * supply the row types, a sort rule for history and menu entries that open paths through the
 * single shared panel.
 */
namespace App.Hubs
{
    using App.HubConnect;
    using AppContext = App.HubConnect.AppContext;
    using bd.bg;
    using eb;
    using jk;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Only one instance may exist. The constructor asserts that shared is still null and then
    /// stores itself there, and nested menu items and user rows reach the panel through Shared.
    /// </summary>
    public class TransferPanel : IStatusListener
    {
        /// <summary>
        /// The five views are handed in by the constructor and never replaced, so the identity
        /// checks against them in GetFocusedList and elsewhere stay valid.
        /// </summary>
        private IColumnLayout userList;
        private IColumnLayout queueList;
        private IColumnLayout uploadList;
        private IColumnLayout downloadList;
        private IColumnLayout historyList;
        /// <summary>
        /// Maps a user name to that user's UserQueue of QueueItems. OnTransferAdded and
        /// OnTransferRemoved add and drop a key here together with the same key in userItems, which
        /// holds that user's row.
        /// </summary>
        private Hashtable userQueues;
        private Hashtable userItems;
        private static TransferPanel shared = null;
        /// <summary>
        /// All four stay -1 until LoadIcons runs. UserItem.UpdateStatus picks one of them as a user
        /// row's image, so rows built before LoadIcons get -1.
        /// </summary>
        public static int PausedUserIconIndex = -1;
        public static int PausedUserIcon = -1;
        public static int ActiveUserIconIndex = -1;
        public static int ActiveUserIcon = -1;

        public TransferPanel(IColumnLayout userList, IColumnLayout uploadList, IColumnLayout downloadList, IColumnLayout historyList, IColumnLayout queueList)
        {
            // A second construction trips this assertion, because Shared can only point at one
            // panel.
            AssertHelper.Assert(shared == null);
            shared = this;
            this.userQueues = new Hashtable();
            this.userItems = new Hashtable();
            this.userList = userList;
            this.queueList = queueList;
            this.uploadList = uploadList;
            this.downloadList = downloadList;
            this.historyList = historyList;
            // Clicking or focusing the queue list's grandparent control refreshes the status of
            // every user row through OnParentActivated.
            this.queueList.Parent.Parent.Click += new EventHandler(this.OnParentActivated);
            this.queueList.Parent.Parent.GotFocus += new EventHandler(this.OnParentActivated);
            // History rows sort with HistoryItemComparer, which compares the size and time columns
            // by number rather than by text.
            historyList.ItemComparer = new HistoryItem.HistoryItemComparer(historyList);
        }

        /// <summary>
        /// Passes the pause mark with two base images to AppContext.leb and keeps the indices it
        /// returns. It must run before any user row is built, because UpdateStatus reads these
        /// fields.
        /// </summary>
        public static void LoadIcons()
        {
            // A 7-by-7 character mask, passed unchanged with each base image to leb.
            char[][] pauseMark = new char[][]
            {
                " X   X ".ToCharArray(),
                "X-X X-X".ToCharArray(),
                "X-X X-X".ToCharArray(),
                "X-X X-X".ToCharArray(),
                "X-X X-X".ToCharArray(),
                "X-X X-X".ToCharArray(),
                " X   X ".ToCharArray()
            };
            PausedUserIcon = 7;
            PausedUserIconIndex = AppContext.leb(AppContext.Shared.ImageList.Images[PausedUserIcon], pauseMark);
            ActiveUserIconIndex = AppContext.zdb;
            ActiveUserIcon = AppContext.leb(AppContext.Shared.ImageList.Images[ActiveUserIconIndex], pauseMark);
        }

        public static TransferPanel Shared
        {
            get
            {
                return shared;
            }
        }

        /// <summary>
        /// Every engine call in this class goes through this property, which returns
        /// DirectConnectApp.Shared.DownloadQueue.
        /// </summary>
        public ConnectionOptions Engine
        {
            get
            {
                return DirectConnectApp.Shared.DownloadQueue;
            }
        }

        /// <summary>
        /// Rebuilds the queue view from the selected user's UserQueue, or leaves it empty when no
        /// user is selected. Redraw is suspended so the clear and the refill show up as one update.
        /// </summary>
        public void RefreshQueueList()
        {
            this.queueList.SuspendRedraw();
            this.queueList.Items.Clear();
            string user = this.GetSelectedUser();
            if (user != null)
            {
                // A selected user row always has a queue entry, because the row and the UserQueue
                // are created and removed together.
                AssertHelper.Assert(this.userQueues.Contains(user));
                UserQueue queue = (UserQueue) this.userQueues[user];
                // The array is sized from the queue length and filled in queue order, so the view
                // shows the same order that OnTransferAdded and ReorderQueue keep in the
                // UserQueue.
                QueueItem[] items = new QueueItem[queue.Length()];
                NodeList.Enumerator enumerator = new NodeList.Enumerator(queue);
                int index = 0;
                while (enumerator.HasNext())
                {
                    items[index++] = (QueueItem) enumerator.Next();
                }
                this.queueList.Items.AddRange(items);
            }
            this.queueList.ResumeRedraw();
        }

        /// <summary>
        /// Returns the text of the first selected user row, or null when none is selected. When
        /// several rows are selected, only the first counts.
        /// </summary>
        public string GetSelectedUser()
        {
            IEnumerator enumerator = this.userList.SelectedItems.GetEnumerator();
            if (enumerator.MoveNext())
            {
                UserItem current = (UserItem) enumerator.Current;
                return current.Text;
            }
            return null;
        }

        /// <summary>
        /// Names without a user row are ignored, so status updates for users with nothing queued
        /// cost nothing.
        /// </summary>
        public override void RefreshUserStatus(string userName)
        {
            if (this.userItems.ContainsKey(userName))
            {
                UserItem userItem = (UserItem) this.userItems[userName];
                userItem.UpdateStatus();
            }
        }

        /// <summary>
        /// Engine callback for a new transfer. Entries for which cad() is true go to the owner's
        /// queue, and all others become history rows.
        /// </summary>
        public override void OnTransferAdded(TransferFile file, bool atFront)
        {
            string user = file.ixc();
            if (file.cad())
            {
                // The first entry for a user creates the UserQueue, the map entry and the visible
                // user row together, which keeps userQueues and userItems keyed alike.
                if (!this.userQueues.Contains(user))
                {
                    this.userQueues.Add(user, new UserQueue());
                    this.userItems[user] = new UserItem(user);
                    this.userList.Items.Add((UserItem) this.userItems[user]);
                }
                QueueItem item = null;
                UserQueue queue = (UserQueue) this.userQueues[user];
                // atFront puts the item at position 0 and otherwise after the last one. For
                // example, with three queued items the new item goes to index 3.
                int index = atFront ? 0 : queue.Length();
                queue.Add(index, item = new QueueItem(file));
                string selectedUser = this.GetSelectedUser();
                // The queue view only shows the selected user's entries, so it is updated in place
                // only for that user. Other users' entries appear the next time RefreshQueueList
                // loads them.
                if (user.Equals(selectedUser))
                {
                    index = atFront ? 0 : this.queueList.Items.Count;
                    this.queueList.Items.Insert(index, item);
                }
            }
            else
            {
                // Both conditions must hold. 0x19000 is 102400, and because the test is strict,
                // nyc() equal to 102400 does not trigger SetPassiveMode.
                if (file.kzc() && (file.nyc() > 0x19000L))
                {
                    DirectConnectApp.Shared.SetPassiveMode(true);
                }
                // History rows are inserted at index 0, so the newest row is added at the top.
                this.historyList.Items.Insert(0, new HistoryItem(file));
                // When sxc() is true, the main form and the download popup are both told, and the
                // popup gets the file's local path.
                if (file.sxc())
                {
                    AppContext.Shared.MainForm.NotifyLargeFile(file);
                    NotificationForm.ShowDownloadPopup(file.GetLocalPath());
                }
            }
        }

        /// <summary>
        /// True when SelectedHashedItem finds a selected row with a non-empty root hash while the
        /// search box is enabled.
        /// </summary>
        public bool HasFileSelected()
        {
            return (this.SelectedHashedItem != null);
        }

        public void OpenSelectedFolder()
        {
            this.OpenSelected(true);
        }

        /// <summary>
        /// Moves the selected queue rows one step or to an end, then writes the resulting order
        /// back to the user's UserQueue and to the engine. It does nothing unless the queue list
        /// has focus.
        /// </summary>
        public void MoveSelectedQueueItems(bool down, bool toEnd)
        {
            if (this.GetFocusedList() == this.queueList)
            {
                this.queueList.SuspendRedraw();
                NodeList moved = new NodeList();
                QueueItem current = null;
                int index = 0;
                while (index < this.queueList.Items.Count)
                {
                    current = (QueueItem) this.queueList.Items[index];
                    // The direction decides whether a selected row is collected with Add or with
                    // AddLast, and that decides the order in which the loop below takes rows out
                    // and reinserts them.
                    if (current.Selected)
                    {
                        if (down != toEnd)
                        {
                            moved.Add(current);
                        }
                        else
                        {
                            moved.AddLast(current);
                        }
                    }
                    index++;
                }
                NodeList.Enumerator enumerator = moved.enumerator();
                while (enumerator.HasNext())
                {
                    current = (QueueItem) enumerator.Next();
                    // Each row is taken out before its new position is worked out, so target
                    // positions are counted in the shortened list.
                    int position = current.Index;
                    current.Remove();
                    if (toEnd)
                    {
                        position = down ? this.queueList.Items.Count : 0;
                    }
                    else
                    {
                        // A one-step move shifts the old index by one. A row at index 2 moved down
                        // is reinserted at 3, and moved up it is reinserted at 1.
                        position += down ? 1 : -1;
                    }
                    // Clamping keeps edge rows where they are. The top row moved up gets -1 and
                    // goes back to 0. In a 5-row list the last row (index 4) moved down is
                    // removed, which leaves 4 rows, and position 5 is cut to 4.
                    if (position < 0)
                    {
                        position = 0;
                    }
                    if (position > this.queueList.Items.Count)
                    {
                        position = this.queueList.Items.Count;
                    }
                    this.queueList.Items.Insert(position, current);
                    // Reselecting the moved rows lets repeated moves keep acting on the same rows.
                    current.Selected = true;
                }
                this.queueList.ResumeRedraw();
                // Every row in the queue view belongs to one user, so the first row's RemoteUser
                // names the queue, and each row's RemotePath is listed in display order for
                // ReorderQueue.
                if (this.queueList.SelectedItems.Count > 0)
                {
                    string username = null;
                    ArrayList order = new ArrayList(this.queueList.Items.Count);
                    IEnumerator enumerator2 = this.queueList.Items.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        if (username == null)
                        {
                            username = ((QueueItem) enumerator2.Current).RemoteUser;
                        }
                        order.Add(((QueueItem) enumerator2.Current).RemotePath);
                    }
                    if ((username != null) && (order.Count > 0))
                    {
                        this.ReorderQueue(username, order);
                    }
                }
            }
        }

        /// <summary>
        /// True when a selected row's user is found in a hub by UserExistsAnywhere, or when
        /// Engine.yxc holds for that user. In the queue list all rows share one user, so only the
        /// first selected row is checked. In the user list the check goes on until a row qualifies.
        /// </summary>
        public bool HasSelectedUserWithQueue()
        {
            IColumnLayout list = this.GetFocusedList();
            bool flag = false;
            if (((list == this.queueList) || (list == this.userList)))
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    TransferItem current = (TransferItem) enumerator.Current;
                    if (HubSession.UserExistsAnywhere(current.RemoteUser))
                    {
                        flag = true;
                        break;
                    }
                    if (this.Engine.yxc(current.RemoteUser))
                    {
                        flag = true;
                        break;
                    }
                    if ((list == this.queueList))
                    {
                        break;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Gives the same answer as HasTrustedSelection.
        /// </summary>
        public bool CanSelectedUsersTrust()
        {
            return this.HasTrustedSelection();
        }

        /// <summary>
        /// On the download list, true if any selected row is not idle. On the queue or user list,
        /// true if Engine.yxc is false for a selected user, and the queue list only checks its
        /// first selected row because all its rows share one user.
        /// </summary>
        public bool CanEnqueueSelected()
        {
            bool flag = false;
            IColumnLayout list = this.GetFocusedList();
            if (list == this.downloadList)
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ProgressItem current = (ProgressItem) enumerator.Current;
                    if (!current.Idle)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            else if ((list == this.queueList) || (list == this.userList))
            {
                foreach (TransferItem item in list.SelectedItems)
                {
                    if (!this.Engine.yxc(item.RemoteUser))
                    {
                        flag = true;
                        break;
                    }
                    if ((list == this.queueList))
                    {
                        break;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Looks only at the download list, and is true when a selected row there is not idle.
        /// </summary>
        public bool HasBusyUploadSelected()
        {
            IColumnLayout list = this.GetFocusedList();
            bool flag = false;
            if ((list != null) && (list == this.downloadList))
            {
                IEnumerator enumerator = this.downloadList.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ProgressItem current = (ProgressItem) enumerator.Current;
                    if (!current.Idle)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// True only when one of the two progress lists has focus and has at least one selected
        /// row.
        /// </summary>
        public bool CanOpenSelected()
        {
            IColumnLayout list = this.GetFocusedList();
            bool flag = false;
            if ((list != null) && ((list == this.downloadList) || (list == this.uploadList)))
            {
                if (list.SelectedItems.Count > 0)
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// In the queue list, any=true accepts any selected row and any=false needs a Partial one.
        /// Progress lists need a non-idle selected row, history needs any selection, and the user
        /// list never qualifies.
        /// </summary>
        public bool CanRemoveItems(bool any)
        {
            IColumnLayout list = this.GetFocusedList();
            bool flag = false;
            if ((list != null) && (list != this.userList))
            {
                if (list == this.queueList)
                {
                    IEnumerator enumerator = this.queueList.SelectedItems.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        QueueItem current = (QueueItem) enumerator.Current;
                        if (any || current.Partial)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                else if ((list == this.downloadList) || (list == this.uploadList))
                {
                    IEnumerator enumerator2 = list.SelectedItems.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        ProgressItem current2 = (ProgressItem) enumerator2.Current;
                        if (!current2.Idle)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                else if (list == this.historyList)
                {
                    flag = this.historyList.SelectedItems.Count > 0;
                }
            }
            return flag;
        }

        /// <summary>
        /// True for a Partial selected queue row, or for any selection in the history list.
        /// </summary>
        public bool HasPartialSelected()
        {
            IColumnLayout list = this.GetFocusedList();
            bool flag = false;
            if (list == this.queueList)
            {
                IEnumerator enumerator = this.queueList.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    QueueItem current = (QueueItem) enumerator.Current;
                    if (current.Partial)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            else if (list == this.historyList)
            {
                flag = this.historyList.SelectedItems.Count > 0;
            }
            return flag;
        }

        /// <summary>
        /// Uses SelectedIndices and counts the selection only when the queue list is the focused
        /// one.
        /// </summary>
        public bool HasSelectedQueued()
        {
            if ((this.GetFocusedList() == this.queueList) && (this.queueList.SelectedIndices.Count > 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Covers the queue, user and history lists. Selections in the progress lists do not count
        /// here.
        /// </summary>
        public bool CanRemoveSelected()
        {
            IColumnLayout list = this.GetFocusedList();
            return ((((list == this.queueList) || (list == this.userList)) || (list == this.historyList)) && (list.SelectedItems.Count > 0));
        }

        /// <summary>
        /// Counts all rows, not only selected ones, in the queue, user or history list that has
        /// focus.
        /// </summary>
        public bool HasListItems()
        {
            IColumnLayout list = this.GetFocusedList();
            return ((((list == this.queueList) || (list == this.userList)) || (list == this.historyList)) && (list.Items.Count > 0));
        }

        /// <summary>
        /// Checks the five views in a fixed order and returns the first one that has focus, or
        /// null. Most selection-based methods depend on this, so they do nothing or return false
        /// when no view has focus.
        /// </summary>
        private IColumnLayout GetFocusedList()
        {
            if (this.downloadList.Focused)
            {
                return this.downloadList;
            }
            if (this.uploadList.Focused)
            {
                return this.uploadList;
            }
            if (this.queueList.Focused)
            {
                return this.queueList;
            }
            if (this.userList.Focused)
            {
                return this.userList;
            }
            if (this.historyList.Focused)
            {
                return this.historyList;
            }
            return null;
        }

        /// <summary>
        /// A null list fails the first comparisons, so SelectedIndices is only read for one of the
        /// three listed views.
        /// </summary>
        public bool CanCancelSelected()
        {
            IColumnLayout list = this.GetFocusedList();
            return (((list == this.downloadList) || (list == this.uploadList)) || (list == this.queueList)) && (list.SelectedIndices.Count > 0);
        }

        /// <summary>
        /// Returns null while the main form's search box is disabled. Otherwise it returns the
        /// first selected row with a non-empty RootHash in the history, queue or progress lists.
        /// The user list is left out because its rows are not FileTransferItems and the cast would
        /// not hold.
        /// </summary>
        private FileTransferItem SelectedHashedItem
        {
            get
            {
                IColumnLayout list = this.GetFocusedList();
                bool flag = !AppContext.Shared.MainForm.GetSearchBox().Enabled;
                FileTransferItem result = null;
                if (!flag)
                {
                    if ((((list == this.historyList) || (list == this.queueList)) || (list == this.downloadList)) || (list == this.uploadList))
                    {
                        foreach (FileTransferItem item in list.SelectedItems)
                        {
                            if (item.RootHash.Length > 0)
                            {
                                result = item;
                                break;
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Takes the first selected row's RemotePath, keeps the part after its last backslash and
        /// starts a search with it. A null result from AfterLast skips the search, and any further
        /// selected rows are ignored.
        /// </summary>
        public void CopyLocalPath()
        {
            IColumnLayout list = this.GetFocusedList();
            if ((((list == this.downloadList) || (list == this.uploadList)) || (list == this.queueList)) || (list == this.historyList))
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                string path = null;
                if (enumerator.MoveNext())
                {
                    path = ((FileTransferItem) enumerator.Current).RemotePath;
                    if ((path = CoreHelpers.AfterLast(path, @"\")) != null)
                    {
                        SearchPanel.Shared.SearchText(path);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a search for the selected row's root hash with a "TTH:" prefix. It does nothing
        /// when SelectedHashedItem is null, which includes the case where the search box is
        /// disabled.
        /// </summary>
        public void CopyHash()
        {
            FileTransferItem item = this.SelectedHashedItem;
            if (item != null)
            {
                SearchPanel.Shared.Search("TTH:" + item.RootHash);
            }
        }

        /// <summary>
        /// Each selected row from a progress list or the queue list hands its user, remote path,
        /// size, local path and root hash to Engine.vad, one call per row.
        /// </summary>
        public void RequeueSelected()
        {
            IColumnLayout list = this.GetFocusedList();
            if (((list == this.downloadList) || (list == this.uploadList)) || (list == this.queueList))
            {
                foreach (FileTransferItem item in list.SelectedItems)
                {
                    this.Engine.vad(item.RemoteUser, item.RemotePath, item.FileSize, item.LocalPath, item.RootHash);
                }
            }
        }

        /// <summary>
        /// The result is Engine.azc() minus Engine.azc(1). For example, 5 and 2 give 3. Nothing
        /// here keeps the result from going below zero.
        /// </summary>
        public int GetFreeSlots()
        {
            return (this.Engine.azc() - this.Engine.azc(1));
        }

        /// <summary>
        /// Acts on the download list only. Each selected row that is not idle and has a remote path
        /// gets Engine.yad with false and true, then SendToUserInHubs with a false last argument.
        /// </summary>
        public void StopSelectedUploads()
        {
            IColumnLayout list = this.GetFocusedList();
            if (list == this.downloadList)
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ProgressItem current = (ProgressItem) enumerator.Current;
                    if (!current.Idle && (current.RemotePath != null))
                    {
                        this.Engine.yad(current.RemoteUser, current.RemotePath, false, true);
                        HubSession.SendToUserInHubs(current.RemoteUser, null, null, false);
                    }
                }
            }
        }

        /// <summary>
        /// Works on any focused list, because every row type here derives from TransferItem. The
        /// call runs once per selected row, so several rows for one user repeat it.
        /// </summary>
        public void SetSelectedUsersTrust(bool trust)
        {
            IColumnLayout list = this.GetFocusedList();
            if (list != null)
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    TransferItem current = (TransferItem) enumerator.Current;
                    if (trust)
                    {
                        HubSession.SendToUserInHubs(current.RemoteUser, null, null, true);
                    }
                    else
                    {
                        HubSession.SelectUserAcrossHubs(current.RemoteUser);
                    }
                }
            }
        }

        /// <summary>
        /// Empty path strings are turned into null before they reach the engine. The paths must not
        /// be null themselves, because Length is read directly. Rows in the download list go
        /// through yad by remote path, and rows in the upload list go through zad by local path.
        /// </summary>
        public void RemoveSelectedTransfers()
        {
            IColumnLayout list = this.GetFocusedList();
            if ((list == this.downloadList) || (list == this.uploadList))
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ProgressItem current = (ProgressItem) enumerator.Current;
                    string remotePath = current.RemotePath;
                    string localPath = current.LocalPath;
                    if (remotePath.Length == 0)
                    {
                        remotePath = null;
                    }
                    if (localPath.Length == 0)
                    {
                        localPath = null;
                    }
                    if (list == this.downloadList)
                    {
                        this.Engine.yad(current.RemoteUser, remotePath, false, true);
                    }
                    if (list == this.uploadList)
                    {
                        this.Engine.zad(current.RemoteUser, localPath);
                    }
                }
            }
        }

        /// <summary>
        /// Needs a selected row in a file-bearing list and an enabled search box, which is the same
        /// gate SelectedHashedItem uses.
        /// </summary>
        public bool CanRunSelected()
        {
            IColumnLayout list = this.GetFocusedList();
            return ((((list == this.historyList) || (list == this.queueList)) || (list == this.downloadList)) || (list == this.uploadList)) && ((list.SelectedIndices.Count > 0) && AppContext.Shared.MainForm.GetSearchBox().Enabled);
        }

        public void OpenSelectedItem()
        {
            this.OpenSelected(false);
        }

        /// <summary>
        /// folder=true opens each row's containing folder, and false opens the file itself. Each
        /// view's row type supplies the LocalPath that is opened.
        /// </summary>
        private void OpenSelected(bool folder)
        {
            IColumnLayout list = this.GetFocusedList();
            if ((list == this.downloadList) || (list == this.uploadList))
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ProgressItem current = (ProgressItem) enumerator.Current;
                    this.OpenPath(current.LocalPath, folder);
                }
            }
            if (list == this.queueList)
            {
                IEnumerator enumerator2 = list.SelectedItems.GetEnumerator();
                while (enumerator2.MoveNext())
                {
                    QueueItem current2 = (QueueItem) enumerator2.Current;
                    // A queue row's file is opened only when the row is Partial, but its folder is
                    // opened either way.
                    if (folder || current2.Partial)
                    {
                        this.OpenPath(current2.LocalPath, folder);
                    }
                }
            }
            if (list == this.historyList)
            {
                IEnumerator enumerator3 = list.SelectedItems.GetEnumerator();
                while (enumerator3.MoveNext())
                {
                    HistoryItem current3 = (HistoryItem) enumerator3.Current;
                    this.OpenPath(current3.LocalPath, folder);
                }
            }
        }

        /// <summary>
        /// Splits the engine's transfer list by kzc() and makes each progress list hold exactly one
        /// row per transfer in its group, in engine order.
        /// </summary>
        public void RefreshTransfers()
        {
            ArrayList list = this.Engine.gzc();
            IEnumerator enumerator = list.GetEnumerator();
            NodeList uploads = new NodeList();
            NodeList downloads = new NodeList();
            while (enumerator.MoveNext())
            {
                TransferFile current = (TransferFile) enumerator.Current;
                // Files with kzc() true are shown in uploadList and the rest in downloadList; i=0
                // pairs downloadList with the downloads group.
                if (current.kzc())
                {
                    uploads.Add(current);
                }
                else
                {
                    downloads.Add(current);
                }
            }
            for (int i = 0; i < 2; i++)
            {
                IColumnLayout view = (i == 0) ? this.downloadList : this.uploadList;
                NodeList files = (i == 0) ? downloads : uploads;
                // The row count is matched to the file count first. For example, 5 rows and 2
                // files drop the last 3 rows, and 3 rows and 5 files append 2 rows.
                while (view.Items.Count > files.Length())
                {
                    view.Items[view.Items.Count - 1].Remove();
                }
                while (view.Items.Count < files.Length())
                {
                    // Placeholder rows are built from the first file, and the loop below
                    // overwrites every row. This branch only runs when files has at least one
                    // entry, so Get(0) is never reached on an empty list.
                    view.Items.Insert(view.Items.Count, new ProgressItem((TransferFile) files.Get(0)));
                }
                // Rows are reused by position, so after a refresh a row can show a different
                // transfer and its selection stays with the position.
                NodeList.Enumerator enumerator2 = new NodeList.Enumerator(files);
                int index = 0;
                while (enumerator2.HasNext())
                {
                    TransferFile file = (TransferFile) enumerator2.Next();
                    ((ProgressItem) view.Items[index]).LoadFrom(file);
                    index++;
                }
            }
        }

        /// <summary>
        /// Engine callback for a dropped transfer. Only entries with cad() true are handled. A
        /// throwaway QueueItem is built from the file so RemoveMatching can find the stored row by
        /// its RemotePath column.
        /// </summary>
        public override void OnTransferRemoved(TransferFile file)
        {
            string user = file.ixc();
            if (file.cad())
            {
                AssertHelper.Assert(this.userQueues.Contains(user));
                UserQueue queue = (UserQueue) this.userQueues[user];
                QueueItem item = (QueueItem) queue.RemoveMatching(new QueueItem(file));
                AssertHelper.Assert(item != null, "Queue and DCQueue are out of sync");
                // ListView is null when the row is not shown, for example when another user's
                // queue is on screen, so only a visible row is taken out of the view.
                if (item.ListView != null)
                {
                    item.Remove();
                }
                // Removing the last entry also removes the user row and both map entries, so a
                // user key exists only while the user has queued entries.
                if (queue.Length() == 0)
                {
                    UserItem userItem = (UserItem) this.userItems[user];
                    userItem.Remove();
                    this.userItems.Remove(user);
                    this.userQueues.Remove(user);
                }
            }
        }

        /// <summary>
        /// Fills a menu with the completed-transfers folder, a separator when history has rows, and
        /// then history download rows. Starting from an empty collection, the folder and separator
        /// take 2 slots, and because the check runs before each add, 9 history entries fit before
        /// Count passes 10.
        /// </summary>
        public void AddFolderMenuItems(Menu.MenuItemCollection items)
        {
            int limit = 10;
            HistoryItem item = null;
            items.Add(new PathMenuItem(DirectConnectApp.Shared.CompletedTransfersDir, this.uploadList.SmallImageList));
            if (this.historyList.Items.Count > 0)
            {
                items.Add(new ClickableMenuItem("-", null));
            }
            IEnumerator enumerator = this.historyList.Items.GetEnumerator();
            while (enumerator.MoveNext() && (items.Count <= limit))
            {
                item = (HistoryItem) enumerator.Current;
                // Upload rows are skipped, but they still use up loop passes and do not count
                // toward the limit.
                if (item.Download)
                {
                    items.Add(new PathMenuItem(item, this.uploadList.SmallImageList));
                }
            }
        }

        /// <summary>
        /// Unlike HasSelectedUserWithQueue, this checks every selected row in any focused list,
        /// including the queue list.
        /// </summary>
        public bool HasTrustedSelection()
        {
            IColumnLayout list = this.GetFocusedList();
            bool flag = false;
            if (list != null)
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    TransferItem current = (TransferItem) enumerator.Current;
                    if (HubSession.UserExistsAnywhere(current.RemoteUser))
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Rebuilds the user's UserQueue in the given order by looking up each item by RemotePath,
        /// then passes the same order to Engine.vzc. Remote paths must be unique within one user's
        /// queue, because the lookup table keeps one item per path.
        /// </summary>
        private void ReorderQueue(string user, ArrayList order)
        {
            UserQueue queue = (UserQueue) this.userQueues[user];
            Hashtable hashtable = new Hashtable(queue.Length());
            NodeList.Enumerator enumerator = queue.enumerator();
            while (enumerator.HasNext())
            {
                QueueItem item = (QueueItem) enumerator.Next();
                hashtable[item.RemotePath] = item;
            }
            // A new UserQueue replaces the old one in userQueues, and the old list's nodes are
            // left untouched.
            queue = new UserQueue();
            IEnumerator enumerator2 = order.GetEnumerator();
            while (enumerator2.MoveNext())
            {
                string key = (string) enumerator2.Current;
                queue.AddLast(hashtable[key]);
            }
            this.userQueues[user] = queue;
            this.Engine.vzc(user, order);
        }

        /// <summary>
        /// On the download list, each non-idle row gets yad(user, path, true, true) followed by
        /// xad(user, true). On the queue or user list, xad(user, true) runs for each selected user,
        /// and only once for the queue list because its rows share one user.
        /// </summary>
        public void PrioritizeSelected()
        {
            IColumnLayout list = this.GetFocusedList();
            if (list == this.downloadList)
            {
                IEnumerator enumerator = this.downloadList.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ProgressItem current = (ProgressItem) enumerator.Current;
                    if (!current.Idle)
                    {
                        this.Engine.yad(current.RemoteUser, current.RemotePath, true, true);
                        this.Engine.xad(current.RemoteUser, true);
                    }
                }
            }
            else if ((list == this.queueList) || (list == this.userList))
            {
                foreach (TransferItem item in list.SelectedItems)
                {
                    this.Engine.xad(item.RemoteUser, true);
                    if ((list == this.queueList))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the focused queue, user or history list. The two queue-related lists ask for
        /// confirmation first, and the history list clears without asking.
        /// </summary>
        public void ClearAll()
        {
            IColumnLayout list = this.GetFocusedList();
            if (((list == this.queueList) || (list == this.userList)) || (list == this.historyList))
            {
                string caption = null;
                if (list == this.userList)
                {
                    caption = "Are you sure that you want to clear your entire queue?";
                }
                else if (list == this.queueList)
                {
                    caption = "Are you sure that you want to remove all items from this queue?";
                }
                // After this check, caption is null exactly when clearing should go ahead. The
                // history list never set a caption, a Yes answer clears it, and a No answer leaves
                // it set.
                if (((caption != null) && (MessageBox.Show(caption, "Clear All Items?", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)) || (caption == null))
                {
                    caption = null;
                }
                if (caption == null)
                {
                    list.SuspendRedraw();
                    // list.gbd() runs before RemoveSelectedItems, which then acts on that list's
                    // selection. RemoveSelectedItems looks up the focused list again instead of
                    // taking list, so focus must still be on the same view.
                    list.gbd();
                    this.RemoveSelectedItems();
                    list.ResumeRedraw();
                }
            }
        }

        /// <summary>
        /// Asks once for a target folder, then for each selected history row joins that folder with
        /// the row's FileName and passes the result, with the current local path, to
        /// FileSizeHelper.cbd. A non-null return becomes the row's new local path. Nothing happens
        /// when no row is selected or the dialog returns null.
        /// </summary>
        public void MoveSelectedFiles()
        {
            IColumnLayout list = this.GetFocusedList();
            if (list == this.historyList)
            {
                string path = null;
                string newFile = null;
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    path = PreferencesForm.BrowseForFolder();
                    if (path != null)
                    {
                        // A do-while is used because the first MoveNext has already moved to the
                        // first row before the folder dialog.
                        do
                        {
                            HistoryItem current = (HistoryItem) enumerator.Current;
                            newFile = path + current.FileName;
                            newFile = CoreHelpers.FileSizeHelper.cbd(newFile, current.LocalPath);
                            if (newFile != null)
                            {
                                current.SetLocalPath(newFile);
                            }
                        }
                        while (enumerator.MoveNext());
                    }
                }
            }
        }

        /// <summary>
        /// For each selected user, calls Engine.xad(user, false), and if the user is found in a hub
        /// also calls SendToUserInHubs. The queue list only processes its first row, because all
        /// its rows share one user.
        /// </summary>
        public void RemoveSelectedUserFiles()
        {
            IColumnLayout list = this.GetFocusedList();
            if ((list == this.queueList) || (list == this.userList))
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    TransferItem current = (TransferItem) enumerator.Current;
                    this.Engine.xad(current.RemoteUser, false);
                    if (HubSession.UserExistsAnywhere(current.RemoteUser))
                    {
                        HubSession.SendToUserInHubs(current.RemoteUser, null, null);
                    }
                    if (list == this.queueList)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Hooked to the Click and GotFocus events of the queue list's grandparent in the
        /// constructor.
        /// </summary>
        public void OnParentActivated(object sender, EventArgs e)
        {
            this.RefreshUserStatuses();
        }

        /// <summary>
        /// Calls UpdateStatus on every user row, selected or not.
        /// </summary>
        public void RefreshUserStatuses()
        {
            IEnumerator enumerator = this.userList.Items.GetEnumerator();
            while (enumerator.MoveNext())
            {
                UserItem current = (UserItem) enumerator.Current;
                current.UpdateStatus();
            }
        }

        public void TrustSelectedUsers()
        {
            this.SetSelectedUsersTrust(true);
        }

        public void UntrustSelectedUsers()
        {
            this.SetSelectedUsersTrust(false);
        }

        /// <summary>
        /// Counts the selection only while the history list has focus.
        /// </summary>
        public bool HasSelectedHistory()
        {
            if (this.GetFocusedList() == this.historyList)
            {
                return this.historyList.SelectedItems.Count > 0;
            }
            return false;
        }

        /// <summary>
        /// History is refreshed through historyList.csb(), which RemoveSelectedItems and
        /// DeleteSelectedFiles also use.
        /// </summary>
        public void ReloadHistory()
        {
            this.historyList.csb();
        }

        /// <summary>
        /// In the queue list, FileSizeHelper.dbd runs on each Partial row's local path, and then
        /// all selected rows go through RemoveSelectedItems. In the history list, dbd runs on every
        /// selected row's local path and the history is reloaded.
        /// </summary>
        public void DeleteSelectedFiles()
        {
            IColumnLayout list = this.GetFocusedList();
            if (list == this.queueList)
            {
                IEnumerator enumerator = list.SelectedItems.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    QueueItem current = (QueueItem) enumerator.Current;
                    if (current.Partial)
                    {
                        CoreHelpers.FileSizeHelper.dbd(current.LocalPath);
                    }
                }
                this.RemoveSelectedItems();
            }
            if (list == this.historyList)
            {
                IEnumerator enumerator2 = list.SelectedItems.GetEnumerator();
                while (enumerator2.MoveNext())
                {
                    HistoryItem current2 = (HistoryItem) enumerator2.Current;
                    CoreHelpers.FileSizeHelper.dbd(current2.LocalPath);
                }
                this.ReloadHistory();
            }
        }

        /// <summary>
        /// Acts on userList's selection whatever view has focus. The selection is copied into a
        /// NodeList first, so the loop does not depend on any changes that engine.qzc makes to the
        /// list.
        /// </summary>
        public void RemoveSelectedUsers()
        {
            ConnectionOptions engine = this.Engine;
            NodeList selected = new NodeList();
            selected.AddAll(this.userList.SelectedItems);
            NodeList.Enumerator enumerator = new NodeList.Enumerator(selected);
            while (enumerator.HasNext())
            {
                UserItem current = (UserItem) enumerator.Next();
                engine.qzc(current.Text);
            }
        }

        /// <summary>
        /// Sends removal to the handler for the focused list. History only reloads, and the
        /// progress lists or no focus do nothing.
        /// </summary>
        public void RemoveSelectedItems()
        {
            IColumnLayout list = this.GetFocusedList();
            if (list == this.queueList)
            {
                this.RemoveQueuedFiles();
            }
            else if (list == this.userList)
            {
                this.RemoveSelectedUsers();
            }
            else if (list == this.historyList)
            {
                this.ReloadHistory();
            }
        }

        /// <summary>
        /// Copies the selection before the loop, as RemoveSelectedUsers does, and calls engine.ozc
        /// with each row's user and remote path.
        /// </summary>
        public void RemoveQueuedFiles()
        {
            ConnectionOptions engine = this.Engine;
            NodeList selected = new NodeList();
            selected.AddAll(this.queueList.SelectedItems);
            NodeList.Enumerator enumerator = new NodeList.Enumerator(selected);
            while (enumerator.HasNext())
            {
                QueueItem current = (QueueItem) enumerator.Next();
                engine.ozc(current.RemoteUser, current.RemotePath);
            }
        }

        /// <summary>
        /// Opens either the path itself or the text up to its last backslash with a backslash
        /// added, through Process.Start. Any exception is swallowed, so a missing file or a bad
        /// path does nothing visible.
        /// </summary>
        public void OpenPath(string path, bool folder)
        {
            try
            {
                if (folder)
                {
                    Process.Start(CoreHelpers.UpToLast(path, @"\") + @"\");
                }
                else
                {
                    Process.Start(path);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Menu entry labeled with the text TagValue finds between backslashes in path, or "error"
        /// when that is null. Clicking it opens path as a folder through the shared panel.
        /// </summary>
        public class FolderItem : ClickableMenuItem
        {
            private string path;

            public FolderItem(string path, ImageList images)
            {
                string str = CoreHelpers.TagValue(path, @"\", @"\");
                if (str != null)
                {
                    base.Text = str;
                }
                else
                {
                    base.Text = "error";
                }
                this.path = path;
                base.Click += new EventHandler(this.OnClick);
                base.ImageList = images;
                base.ImageIndex = ISearchHandler.FileTypeResolver.GetImageIndex(base.Text);
            }

            private void OnClick(object sender, EventArgs e)
            {
                TransferPanel.Shared.OpenPath(this.path, true);
            }
        }

        /// <summary>
        /// Menu entry for a history file or a folder. The flag set by the constructor decides both
        /// the icon and whether OpenPath opens the path itself or its folder.
        /// </summary>
        public class PathMenuItem : ClickableMenuItem
        {
            private string path;
            private bool folder;

            public PathMenuItem(TransferPanel.HistoryItem item, ImageList images)
            {
                // Column 3 of a history row holds its local path, so the entry opens the file that
                // row points to.
                this.init(item.Text, item.SubItems[3].Text, images, false);
            }

            public PathMenuItem(string folderPath, ImageList images)
            {
                string str2;
                // The label is the text TagValue finds between backslashes, with "Folder" as the
                // fallback when it returns null.
                string str = CoreHelpers.TagValue(folderPath, @"\", @"\");
                if (str != null)
                {
                    str2 = str;
                }
                else
                {
                    str2 = "Folder";
                }
                this.init(str2, folderPath, images, true);
            }

            private void init(string text, string path, ImageList images, bool isFolder)
            {
                base.Text = text;
                this.folder = isFolder;
                this.path = path;
                base.Click += new EventHandler(this.OnClick);
                base.ImageList = images;
                // Folders always use image 20, and files take an image index looked up from their
                // label.
                if (this.folder)
                {
                    base.ImageIndex = 20;
                }
                else
                {
                    base.ImageIndex = ISearchHandler.FileTypeResolver.GetImageIndex(base.Text);
                }
            }

            private void OnClick(object sender, EventArgs e)
            {
                TransferPanel.Shared.OpenPath(this.path, this.folder);
            }
        }

        /// <summary>
        /// Base of all row types. It stores the remote user, which is either given directly (user
        /// rows) or read from a TransferFile through ixc(), and the read value is asserted to be
        /// non-null.
        /// </summary>
        public abstract class TransferItem : ListViewItem
        {
            private string remoteUser;

            public TransferItem(string user)
            {
                this.remoteUser = user;
            }

            public TransferItem(TransferFile from)
            {
                this.LoadFrom(from);
            }

            /// <summary>
            /// Used by UserQueue.RemoveMatching, and each subclass decides what counts as the same
            /// row.
            /// </summary>
            public abstract bool Matches(TransferPanel.TransferItem t);
            public virtual void LoadFrom(TransferFile from)
            {
                this.remoteUser = from.ixc();
                AssertHelper.Assert(this.remoteUser != null);
            }

            public string RemoteUser
            {
                get
                {
                    return this.remoteUser;
                }
            }
        }

        /// <summary>
        /// Queue row with columns for name, size, percent done, remote path and local path, at
        /// indices 0 to 4.
        /// </summary>
        public class QueueItem : TransferPanel.FileTransferItem
        {
            public int queuePosition;
            private bool partial;

            public QueueItem(TransferFile from) : base(from)
            {
                base.Text = this.FileName;
                base.SubItems.Add(CoreHelpers.FormatSize(this.FileSize));
                // A row counts as Partial as soon as its stored position is non-zero.
                this.partial = this.FilePosition != 0L;
                if (this.FileSize != 0L)
                {
                    // Integer percent of position over size, for example 512 of 2048 gives 25%. A
                    // zero size shows 0% and avoids dividing by zero.
                    base.SubItems.Add("" + ((from.nxc() * 100L) / from.GetSize()) + "%");
                }
                else
                {
                    base.SubItems.Add("0%");
                }
                base.SubItems.Add(this.RemotePath);
                base.SubItems.Add(this.LocalPath);
                base.ImageIndex = ISearchHandler.FileTypeResolver.GetImageIndex(base.Text);
            }

            /// <summary>
            /// Two queue rows match when their column-3 text, the remote path, is equal. This is
            /// what lets OnTransferRemoved find a row with a freshly built copy.
            /// </summary>
            public override bool Matches(TransferPanel.TransferItem t)
            {
                return this.SubItems[3].Text.Equals(t.SubItems[3].Text);
            }

            public bool Partial
            {
                get
                {
                    return this.partial;
                }
            }
        }

        /// <summary>
        /// History row with columns for name, size, user, local path, direction and date/time, at
        /// indices 0 to 5.
        /// </summary>
        public class HistoryItem : TransferPanel.FileTransferItem
        {
            private long timestamp;
            private bool download = false;

            public HistoryItem(TransferFile from) : base(from)
            {
                DateTime now = DateTime.Now;
                // Creation time in ticks, which the comparer uses for column 5 because the
                // displayed date string would not sort in time order.
                this.timestamp = now.Ticks;
                this.download = from.sxc();
                base.Text = this.fileName;
                base.SubItems.Add(CoreHelpers.FormatSize(this.size));
                base.SubItems.Add(this.RemoteUser);
                base.SubItems.Add(this.LocalPath);
                base.SubItems.Add(this.Download ? "Download" : "Upload");
                base.SubItems.Add(now.ToShortDateString() + " - " + now.ToShortTimeString());
                base.ImageIndex = ISearchHandler.FileTypeResolver.GetImageIndex(base.Text);
            }

            /// <summary>
            /// The field and column 3 are updated together, so OpenSelected, which reads the field,
            /// and PathMenuItem, which reads column 3, see the same path.
            /// </summary>
            public void SetLocalPath(string to)
            {
                this.localFilePath = to;
                base.SubItems[3].Text = this.localFilePath;
            }

            /// <summary>
            /// History rows are never removed by value. The assertion marks such a call, and the
            /// method falls back to Equals.
            /// </summary>
            public override bool Matches(TransferPanel.TransferItem t)
            {
                AssertHelper.Assert(false, "It don't make sense to remove hist items by value");
                return this.Equals(t);
            }

            public bool Download
            {
                get
                {
                    return this.download;
                }
            }

            public class HistoryItemComparer : IColumnLayout.ListItemComparer
            {
                public HistoryItemComparer(IColumnLayout list) : base(list)
                {
                }

                /// <summary>
                /// Column 1 compares sizes as numbers and column 5 compares creation ticks. Any
                /// other column falls back to text comparison.
                /// </summary>
                protected override int CompareItems(object x, object y)
                {
                    int num = 0;
                    TransferPanel.HistoryItem first = (TransferPanel.HistoryItem) x;
                    TransferPanel.HistoryItem second = (TransferPanel.HistoryItem) y;
                    switch (this.SortColumn)
                    {
                        case 1:
                            num = base.CompareNumbers(first.size, second.size);
                            return num;

                        case 5:
                            num = base.CompareNumbers(first.timestamp, second.timestamp);
                            return num;
                    }
                    num = base.CompareText(x, y);
                    return num;
                }
            }
        }

        /// <summary>
        /// Progress row with seven columns: name, size, text from CoreHelpers.jyb of nyc(),
        /// progress text, user, local path and remote path.
        /// </summary>
        public class ProgressItem : TransferPanel.FileTransferItem
        {
            private bool idle;

            public ProgressItem(TransferFile from) : base(from)
            {
                base.Text = "";
                base.SubItems.Add("");
                base.SubItems.Add("");
                base.SubItems.Add("");
                base.SubItems.Add("");
                base.SubItems.Add("");
                base.SubItems.Add("");
                // The base constructor has already called this LoadFrom override while the row had
                // only one sub-item, and the guard made that call skip. Now that seven columns
                // exist, this call fills them.
                this.LoadFrom(from);
            }

            /// <summary>
            /// Values for the progress template keys: "%" for a literal percent sign, R for the
            /// absolute difference between size and nxc(), H for nxc(), S for size, T for time left
            /// and P for percent.
            /// </summary>
            private Hashtable BuildFormatMap(TransferFile from)
            {
                Hashtable hashtable = new Hashtable(4);
                hashtable["%"] = "%";
                hashtable["R"] = CoreHelpers.FormatSize(Math.Abs(from.GetSize() - from.nxc()));
                hashtable["H"] = CoreHelpers.FormatSize(from.nxc());
                hashtable["S"] = CoreHelpers.FormatSize(from.GetSize());
                hashtable["T"] = this.FormatTimeLeft(from);
                hashtable["P"] = this.FormatPercent(from);
                return hashtable;
            }

            public bool Idle
            {
                get
                {
                    return this.idle;
                }
            }

            /// <summary>
            /// Copies input and replaces "%" plus the next character with that key's value. An
            /// unknown key is dropped together with its "%", and a "%" in the last position is
            /// copied as is. For example, "%Q%" gives "%", and "%P - %T" at 25% gives "25% - "
            /// followed by the T value.
            /// </summary>
            private string FormatTemplate(string input, Hashtable map)
            {
                char ch = '%';
                StringBuilder builder = new StringBuilder(input.Length * 2);
                int length = input.Length;
                int index = 0;
                while (index < length)
                {
                    char ch2 = input[index];
                    if ((input[index] == ch) && (index < (length - 1)))
                    {
                        string key = "" + input[++index];
                        if (map.ContainsKey(key))
                        {
                            builder.Append(map[key]);
                        }
                    }
                    else
                    {
                        builder.Append(ch2);
                    }
                    index++;
                }
                return builder.ToString();
            }

            /// <summary>
            /// Integer division rounds down, so 333 of 1000 shows 33%. A zero size stays "0%".
            /// </summary>
            private string FormatPercent(TransferFile from)
            {
                string str = "0%";
                if (from.GetSize() != 0L)
                {
                    str = "" + ((from.nxc() * 100L) / from.GetSize()) + "%";
                }
                return str;
            }

            /// <summary>
            /// Divides what is left (size minus nxc()) by nyc(), for example (1000 - 400) / 100 =
            /// 6, and formats the result with CoreHelpers.pyc. It is empty when nyc() is 0, which
            /// avoids dividing by zero.
            /// </summary>
            private string FormatTimeLeft(TransferFile from)
            {
                string str = "";
                if (from.nyc() != 0L)
                {
                    int seconds = (int) ((from.GetSize() - from.nxc()) / from.nyc());
                    str = CoreHelpers.pyc(seconds);
                }
                return str;
            }

            private string FormatProgress(TransferFile from, string format)
            {
                return this.FormatTemplate(format, this.BuildFormatMap(from));
            }

            public override void LoadFrom(TransferFile from)
            {
                // A count of 1 means the columns do not exist yet, which happens only during base
                // construction, so the update is skipped.
                if (base.SubItems.Count != 1)
                {
                    base.LoadFrom(from);
                    string[] strArray = new string[7];
                    string fileName = CoreHelpers.AfterLast(from.GetLocalPath(), @"\");
                    // The saved format is used only while GUIUseCustomProgressFormat is true, and
                    // otherwise the default "%P - %T" applies.
                    string str2 = DirectConnectApp.Shared.Preferences.GetString("GUIProgressFormat", "%P - %T");
                    if (!DirectConnectApp.Shared.Preferences.GetBool("GUIUseCustomProgressFormat", false))
                    {
                        str2 = "%P - %T";
                    }
                    this.remoteFilePath = from.mxc();
                    this.localFilePath = from.GetLocalPath();
                    // When syc() is true, the name comes from tyc(). Otherwise it is the part of
                    // the local path after the last backslash, and the whole path is used when
                    // AfterLast returns null.
                    if (from.syc())
                    {
                        fileName = from.tyc();
                    }
                    if (fileName == null)
                    {
                        fileName = from.GetLocalPath();
                    }
                    // Text, ImageIndex and each column are written only when they change, so a
                    // refresh that finds nothing new leaves the row untouched.
                    if (base.Text != fileName)
                    {
                        base.Text = fileName;
                    }
                    this.idle = from.uyc();
                    // While uyc() or syc() is true, size and the jyb column show "--". The
                    // progress column shows "--" for syc() and otherwise "Idle".
                    if (from.uyc() || from.syc())
                    {
                        strArray[1] = "--";
                        strArray[2] = "--";
                        if (from.syc())
                        {
                            strArray[3] = "--";
                        }
                        else
                        {
                            strArray[3] = "Idle";
                        }
                    }
                    else
                    {
                        strArray[1] = CoreHelpers.FormatSize(from.GetSize());
                        strArray[2] = CoreHelpers.jyb((int) from.nyc());
                        strArray[3] = this.FormatProgress(from, str2);
                    }
                    strArray[4] = from.ixc();
                    strArray[5] = from.GetLocalPath();
                    strArray[6] = from.mxc();
                    int num = ISearchHandler.FileTypeResolver.GetImageIndex(fileName);
                    if (base.ImageIndex != num)
                    {
                        base.ImageIndex = num;
                    }
                    // Starts at 1 because column 0 is the row's Text, which was set above.
                    for (int i = 1; i < 7; i++)
                    {
                        if (!strArray[i].Equals(base.SubItems[i].Text))
                        {
                            base.SubItems[i].Text = strArray[i];
                        }
                    }
                }
            }

            /// <summary>
            /// Progress rows match only themselves.
            /// </summary>
            public override bool Matches(TransferPanel.TransferItem t)
            {
                return this.Equals(t);
            }
        }

        /// <summary>
        /// Holds the file fields shared by queue, history and progress rows, copied from the
        /// TransferFile when LoadFrom runs.
        /// </summary>
        public abstract class FileTransferItem : TransferPanel.TransferItem
        {
            protected string root;
            protected string localFilePath;
            protected string fileName;
            protected string remoteFilePath;
            protected long size;
            protected long filePosition;

            public FileTransferItem(TransferFile from) : base(from)
            {
                // LoadFrom is virtual, so for a ProgressItem this call reaches
                // ProgressItem.LoadFrom, which is why that override checks its column count.
                this.LoadFrom(from);
            }

            public virtual void LoadFrom(TransferFile from)
            {
                base.LoadFrom(from);
                this.root = from.lxc();
                this.localFilePath = from.GetLocalPath();
                this.remoteFilePath = from.mxc();
                this.size = from.GetSize();
                this.filePosition = from.nxc();
                // The file name is the part of the local path after the last backslash, and the
                // whole local path is used when AfterLast returns null.
                this.fileName = CoreHelpers.AfterLast(from.GetLocalPath(), @"\");
                if (this.fileName == null)
                {
                    this.fileName = from.GetLocalPath();
                }
                AssertHelper.Assert(this.root != null);
            }

            public string RootHash
            {
                get
                {
                    return this.root;
                }
            }

            public string FileName
            {
                get
                {
                    return this.fileName;
                }
            }

            public string LocalPath
            {
                get
                {
                    return this.localFilePath;
                }
            }

            public string RemotePath
            {
                get
                {
                    return this.remoteFilePath;
                }
            }

            public long FileSize
            {
                get
                {
                    return this.size;
                }
            }

            public long FilePosition
            {
                get
                {
                    return this.filePosition;
                }
            }
        }

        /// <summary>
        /// A user's queue, kept in the same order as the queue view shows for that user.
        /// </summary>
        private class UserQueue : NodeList
        {
            public object RemoveMatching(TransferPanel.TransferItem val)
            {
                object obj2 = null;
                // The list is circular with head as a sentinel, so the walk ends when it comes
                // back to head. Only the first match is removed, and null is returned when nothing
                // matches.
                for (NodeList.Node node = this.head.next; node != this.head; node = node.next)
                {
                    // val's own Matches decides, so a QueueItem probe compares remote paths.
                    if (val.Matches((TransferPanel.TransferItem) node.val))
                    {
                        obj2 = node.Remove();
                        break;
                    }
                }
                return obj2;
            }
        }

        public class UserItem : TransferPanel.TransferItem
        {
            public UserItem(string name) : base(name)
            {
                base.Text = name;
                // Column 1 shows the status text, and UpdateStatus sets it right away.
                base.SubItems.Add("");
                this.UpdateStatus();
            }

            public void UpdateStatus()
            {
                int imageIndex = base.ImageIndex;
                bool paused = TransferPanel.Shared.Engine.yxc(this.RemoteUser);
                bool online = HubSession.UserExistsAnywhere(this.RemoteUser);
                // Users found in a hub get one of PausedUserIconIndex and PausedUserIcon, and
                // other users get one of ActiveUserIcon and ActiveUserIconIndex. Within each pair,
                // yxc() picks which one, and the same value sets the status text to "Paused" or
                // "Active".
                if (online)
                {
                    imageIndex = paused ? TransferPanel.PausedUserIconIndex : TransferPanel.PausedUserIcon;
                }
                else
                {
                    imageIndex = paused ? TransferPanel.ActiveUserIcon : TransferPanel.ActiveUserIconIndex;
                }
                base.SubItems[1].Text = paused ? "Paused" : "Active";
                // The image is assigned only when it differs, so a refresh with no change leaves
                // the row untouched.
                if (imageIndex != base.ImageIndex)
                {
                    base.ImageIndex = imageIndex;
                }
            }

            /// <summary>
            /// User rows match by their text, which is the user name.
            /// </summary>
            public override bool Matches(TransferPanel.TransferItem t)
            {
                return base.Text.Equals(t.Text);
            }
        }
    }
}
