using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using bd.bg;
using eb;
using jk;
using App.Hubs;

namespace App.HubConnect {
    /// <summary>
    /// The shell of the main window: opens the hub, private message, browse, search and Connect
    /// views in tabs of the views TabControl (or in DockHolder windows when the user asked for
    /// separate windows), hands them back by integer handle, keeps track of the view in front,
    /// floats and docks them, closes them and keeps the shared image list.
    /// </summary>
    public class AppContext {
        #region Nested types.
        /// <summary>
        /// One open view, the tab page that holds it while docked and the window that holds it
        /// while floating.
        /// </summary>
        private class ViewEntry {
            public int Handle;
            public ConnectionState View;
            public wbb.Magic.Controls.TabPage Page;
            public ConnectionState.DockHolder Holder;
            /// <summary>
            /// The icon the view shows when nothing asks for attention.
            /// </summary>
            public int BaseIcon;
            public int Icon;
            /// <summary>
            /// True between the view's OnShow and OnHide.
            /// </summary>
            public bool Shown;
        }

        /// <summary>
        /// An entry of the Window menu: a click brings its view or form forward.
        /// </summary>
        private class WindowMenuItem : ClickableMenuItem {
            private readonly object target;

            public WindowMenuItem(string text, ImageList images, int imageIndex, object target)
                : base(text, images, imageIndex, Shortcut.None, null) {
                this.target = target;
            }

            protected override void OnClick(EventArgs e) {
                base.OnClick(e);
                ConnectionState view = target as ConnectionState;
                if (view != null) {
                    AppContext.Shared.FocusWindow(view);
                } else {
                    Form form = (Form)target;
                    form.Show();
                    if (form.WindowState == FormWindowState.Minimized) {
                        form.WindowState = FormWindowState.Normal;
                    }
                    form.Activate();
                }
            }
        }
        #endregion

        #region Data Members.
        /// <summary>
        /// Icon of an online user in the transfer panel; zdb is a greyed copy of it.
        /// </summary>
        private const int UserIcon = 7;

        private static AppContext shared;
        private static int offlineUserIcon = -1;

        private readonly MainLayout mainForm;
        private readonly wbb.Magic.Controls.TabControl tabs;
        /// <summary>
        /// Open views in the order they were opened.
        /// </summary>
        private readonly ArrayList entries = new ArrayList();
        private readonly Hashtable byHandle = new Hashtable();
        private readonly ArrayList forms = new ArrayList();
        private int nextHandle = 1;
        private ConnectionState current;
        /// <summary>
        /// The page that was selected when the views were last brought up to date.
        /// </summary>
        private wbb.Magic.Controls.TabPage lastSelected;
        /// <summary>
        /// Set while a view is being placed, so tab selection events wait for it to be ready, and
        /// while every view closes with the main window.
        /// </summary>
        private bool holdUpdates;
        #endregion

        #region Constructors.
        /// <summary>
        /// Made once, from the main window and its views TabControl; becomes Shared.
        /// </summary>
        public AppContext(MainLayout mainForm, wbb.Magic.Controls.TabControl viewTabs) {
            this.mainForm = mainForm;
            tabs = viewTabs;
            shared = this;
            mainForm.Activated += new EventHandler(OnMainActivated);
            mainForm.Closed += new EventHandler(OnMainClosed);
        }
        #endregion

        #region Public Properties.
        public static AppContext Shared {
            get { return shared; }
        }

        public MainLayout MainForm {
            get { return mainForm; }
        }

        /// <summary>
        /// The image list shared by the main window and every view.
        /// </summary>
        public ImageList ImageList {
            get { return mainForm.smallImages; }
        }

        /// <summary>
        /// The view in front: the view of the selected tab while the main window is active, or
        /// the view of the floating window last activated. Null when no view is in front (for
        /// example on the welcome tab).
        /// </summary>
        public ConnectionState CurrentConnection {
            get { return current; }
        }

        /// <summary>
        /// Index in the shared list of a greyed copy of the user icon, for users who are offline;
        /// made on first use.
        /// </summary>
        public static int zdb {
            get {
                if (offlineUserIcon < 0) {
                    Bitmap user = new Bitmap(shared.ImageList.Images[UserIcon]);
                    offlineUserIcon = oeb(ImageScaler.kfb(user));
                }
                return offlineUserIcon;
            }
        }
        #endregion

        #region Icons.
        /// <summary>
        /// Adds a copy of image with a mark drawn in its bottom right corner to the shared list
        /// and returns its index. Each string of overlay is one row of the mark: 'X' is a black
        /// pixel, '-' a white one, and any other character leaves the image as it is.
        /// </summary>
        public static int leb(Image image, char[][] overlay) {
            Bitmap copy = new Bitmap(image);
            int width = 0;
            foreach (char[] row in overlay) {
                width = Math.Max(width, row.Length);
            }
            int left = copy.Width - width;
            int top = copy.Height - overlay.Length;
            for (int y = 0; y < overlay.Length; y++) {
                for (int x = 0; x < overlay[y].Length; x++) {
                    if (overlay[y][x] == 'X') {
                        copy.SetPixel(left + x, top + y, Color.Black);
                    } else if (overlay[y][x] == '-') {
                        copy.SetPixel(left + x, top + y, Color.White);
                    }
                }
            }
            return oeb(copy);
        }

        /// <summary>
        /// Adds image to the shared list and returns its index.
        /// </summary>
        public static int oeb(Image image) {
            ImageList images = shared.ImageList;
            images.Images.Add(image);
            return images.Images.Count - 1;
        }
        #endregion

        #region Opening views.
        /// <summary>
        /// Opens a hub view for address in front; mfb(handle) gives the view.
        /// </summary>
        public int AddHubTab(string address) {
            return AddView(new HubView(), DockState.Hub, address, 12, "HubsInWindows", true);
        }

        /// <summary>
        /// Opens a private message view for user, behind the view in front; GetView(handle)
        /// gives the view.
        /// </summary>
        public int AddPrivateTab(string user) {
            return AddView(new MessageView(), DockState.Message, user, 16, "MessagesInWindows", false);
        }

        /// <summary>
        /// Opens a view of user's files in front; CreateView(handle) gives the view.
        /// </summary>
        public int AddBrowserTab(string user) {
            return AddView(new BrowseView(), DockState.Browse, user, 46, "FilesInWindows", true);
        }

        /// <summary>
        /// Opens a search view in front; createSearchTab(handle) gives the view.
        /// </summary>
        public int CreateTabPage(string caption) {
            return AddView(new SearchView(), DockState.Search, caption, 15, "SearchInWindows", true);
        }

        /// <summary>
        /// Opens the Connect view (its tab is called name), or brings it forward when it is
        /// already open. ConnectView.Current is set once it is shown.
        /// </summary>
        public void CreateView(string name) {
            foreach (ViewEntry entry in entries) {
                if (entry.View is ConnectView) {
                    BringForward(entry);
                    return;
                }
            }
            ConnectView view = new ConnectView();
            string title = view.Title;
            AddView(view, DockState.Connect, title != null ? title : name, 3, "ConnectInWindow", true);
        }

        /// <summary>
        /// Places view in a new tab page, or in a window of its own when the preference
        /// windowPreference is set, and gives it the images, colours and layout it starts with.
        /// </summary>
        private int AddView(ConnectionState view, DockState kind, string title, int icon, string windowPreference, bool inFront) {
            PreferenceStore prefs = DirectConnectApp.Shared.Preferences;
            ViewEntry entry = new ViewEntry();
            entry.Handle = nextHandle++;
            entry.View = view;
            entry.BaseIcon = entry.Icon = icon;
            view.DockState = kind;
            view.Owner = this;
            view.Dock = DockStyle.Fill;
            view.Text = title;

            entry.Page = new wbb.Magic.Controls.TabPage();
            entry.Page.Title = title;
            entry.Page.ImageIndex = icon;
            entry.Page.Controls.Add(view);
            entry.Page.VisibleChanged += new EventHandler(OnPageVisibleChanged);

            entries.Add(entry);
            byHandle[entry.Handle] = entry;

            holdUpdates = true;
            try {
                if (prefs.GetBool(windowPreference, false)) {
                    Float(entry);
                } else {
                    tabs.TabPages.Add(entry.Page);
                    if (inFront) {
                        tabs.SelectedTab = entry.Page;
                    }
                }
                view.ApplyImageList(ImageList);
                ApplyStyle(view, prefs);
                view.RestoreLayout();
                if (view is ViewBase) {
                    ((ViewBase)view).Reload();
                }
            } finally {
                holdUpdates = false;
            }
            if (inFront) {
                BringForward(entry);
            } else {
                UpdateViews();
            }
            return entry.Handle;
        }
        #endregion

        #region Views by handle.
        /// <summary>
        /// The hub view opened by AddHubTab.
        /// </summary>
        public HubView mfb(int handle) {
            return (HubView)GetView(handle);
        }

        /// <summary>
        /// The view of a handle; null once the view is closed.
        /// </summary>
        public ConnectionState GetView(int handle) {
            ViewEntry entry = (ViewEntry)byHandle[handle];
            return entry != null ? entry.View : null;
        }

        /// <summary>
        /// The browse view opened by AddBrowserTab.
        /// </summary>
        public BrowseView CreateView(int handle) {
            return (BrowseView)GetView(handle);
        }

        /// <summary>
        /// The search view opened by CreateTabPage.
        /// </summary>
        public SearchView createSearchTab(int handle) {
            return (SearchView)GetView(handle);
        }

        /// <summary>
        /// Sets the title of a hub view's tab or window.
        /// </summary>
        public void mgb(int handle, string title) {
            SetTitle((ViewEntry)byHandle[handle], title);
        }

        /// <summary>
        /// Sets the title of a search view's tab or window.
        /// </summary>
        public void setSearchTabName(int handle, string name) {
            SetTitle((ViewEntry)byHandle[handle], name);
        }

        private void SetTitle(ViewEntry entry, string title) {
            if (entry == null) {
                return;
            }
            entry.View.Text = title;
            entry.Page.Title = title;
            if (entry.Holder != null) {
                entry.Holder.Text = title;
            }
        }
        #endregion

        #region Focus.
        /// <summary>
        /// With dockMode 0, brings view forward (selects its tab or activates its window), makes
        /// it the current view, gives it back its own icon and lets it focus its input. Any
        /// other dockMode is the index of an icon for the view's tab or window: a view behind
        /// asks for attention with it (67 new chat, 69 new results), and the focus hooks of the
        /// view being brought forward pass its own icon.
        /// </summary>
        public void FocusWindow(ConnectionState view, int dockMode = 0) {
            ViewEntry entry = Find(view);
            if (entry == null) {
                return;
            }
            if (dockMode != 0) {
                SetIcon(entry, dockMode);
                return;
            }
            BringForward(entry);
        }

        private void BringForward(ViewEntry entry) {
            ConnectionState view = entry.View;
            if (entry.Holder != null) {
                if (entry.Holder.WindowState == FormWindowState.Minimized) {
                    entry.Holder.WindowState = FormWindowState.Normal;
                }
                entry.Holder.Show();
                entry.Holder.Activate();
            } else {
                if (!tabs.TabPages.Contains(entry.Page)) {
                    tabs.TabPages.Add(entry.Page);
                }
                tabs.SelectedTab = entry.Page;
            }
            UpdateViews();
            current = view;
            SetIcon(entry, entry.BaseIcon);
            view.Focus();
            // The focus hooks pass the view's own icon back to FocusWindow.
            ViewBase viewBase = view as ViewBase;
            if (viewBase != null) {
                viewBase.OnNavigate();
                viewBase.FocusInput();
            } else if (view is SearchView) {
                ((SearchView)view).FocusSearch();
            }
        }

        /// <summary>
        /// Called by a DockHolder when it is activated: its view becomes the current view.
        /// </summary>
        public void ir(Form holder) {
            ViewEntry entry = FindByContainer(holder);
            if (entry != null) {
                current = entry.View;
                SetIcon(entry, entry.BaseIcon);
            }
        }

        private void OnMainActivated(object sender, EventArgs e) {
            SelectedTabToFront();
        }

        /// <summary>
        /// Makes the view of the selected tab the current view (none for the welcome tab) and
        /// gives it back its own icon.
        /// </summary>
        private void SelectedTabToFront() {
            ViewEntry entry = FindByContainer(tabs.SelectedTab);
            current = entry != null ? entry.View : null;
            if (entry != null) {
                SetIcon(entry, entry.BaseIcon);
            }
        }

        /// <summary>
        /// Sets the icon of a view's tab or window (ViewBase.SetIcon).
        /// </summary>
        internal void SetIcon(ConnectionState view, int imageIndex) {
            ViewEntry entry = Find(view);
            if (entry != null) {
                SetIcon(entry, imageIndex);
            }
        }

        private void SetIcon(ViewEntry entry, int imageIndex) {
            if (entry.Icon == imageIndex) {
                return;
            }
            entry.Icon = imageIndex;
            entry.Page.ImageIndex = imageIndex;
            if (entry.Holder != null) {
                entry.Holder.Icon = IconOf(imageIndex);
            }
        }

        private Icon IconOf(int imageIndex) {
            Bitmap bitmap = new Bitmap(ImageList.Images[imageIndex]);
            Icon icon = Icon.FromHandle(bitmap.GetHicon());
            bitmap.Dispose();
            return icon;
        }

        private void OnPageVisibleChanged(object sender, EventArgs e) {
            if (!holdUpdates) {
                UpdateViews();
            }
        }

        /// <summary>
        /// Calls OnHide on the views that went out of sight and OnShow on those that came into
        /// it (a docked view is in sight while its tab is selected, a floating one always), and
        /// makes the view of a newly selected tab the current view.
        /// </summary>
        private void UpdateViews() {
            wbb.Magic.Controls.TabPage selected = tabs.SelectedTab;
            foreach (ViewEntry entry in (ArrayList)entries.Clone()) {
                bool shown = entry.Holder != null || entry.Page == selected;
                if (shown != entry.Shown && !shown) {
                    entry.Shown = false;
                    if (entry.View is ViewBase) {
                        ((ViewBase)entry.View).OnHide();
                    }
                }
            }
            foreach (ViewEntry entry in (ArrayList)entries.Clone()) {
                bool shown = entry.Holder != null || entry.Page == selected;
                if (shown != entry.Shown && shown) {
                    entry.Shown = true;
                    if (entry.View is ViewBase) {
                        ((ViewBase)entry.View).OnShow();
                    }
                }
            }
            if (selected != lastSelected) {
                lastSelected = selected;
                SelectedTabToFront();
            }
        }
        #endregion

        #region Floating and docking.
        /// <summary>
        /// Moves the view of page out of the tabs into a window of its own.
        /// </summary>
        public void FloatTab(wbb.Magic.Controls.TabPage page) {
            ViewEntry entry = FindByContainer(page);
            if (entry != null && entry.Holder == null) {
                holdUpdates = true;
                try {
                    Float(entry);
                } finally {
                    holdUpdates = false;
                }
                BringForward(entry);
            }
        }

        private void Float(ViewEntry entry) {
            ConnectionState view = entry.View;
            if (tabs.TabPages.Contains(entry.Page)) {
                tabs.TabPages.Remove(entry.Page);
            }
            // The window takes the bounds last saved for this kind of view when it loads.
            ConnectionState.DockHolder holder = new ConnectionState.DockHolder(view.DockState);
            holder.Text = entry.Page.Title;
            holder.Icon = IconOf(entry.Icon);
            entry.Page.Controls.Remove(view);
            holder.Controls.Add(view);
            entry.Holder = holder;
            holder.Show();
        }

        /// <summary>
        /// Puts the view of a floating window back into a tab (Ctrl+D or Dock in the window's
        /// system menu) and closes the window.
        /// </summary>
        public void er(Form holder) {
            ViewEntry entry = FindByContainer(holder);
            if (entry == null) {
                return;
            }
            holdUpdates = true;
            try {
                holder.Controls.Remove(entry.View);
                entry.Page.Controls.Add(entry.View);
                // Cleared before closing, so the close that follows finds no view in the window.
                entry.Holder = null;
                holder.Close();
                tabs.TabPages.Add(entry.Page);
            } finally {
                holdUpdates = false;
            }
            BringForward(entry);
        }
        #endregion

        #region Closing.
        /// <summary>
        /// Closes the view held by a tab page or a floating window: the view leaves sight, saves
        /// its layout and lets its owner go (ClearAll), and its tab is removed. A window passed
        /// here is already closing.
        /// </summary>
        public void close(Control holder) {
            ViewEntry entry = FindByContainer(holder);
            if (entry == null) {
                return;
            }
            entries.Remove(entry);
            byHandle.Remove(entry.Handle);
            ConnectionState view = entry.View;
            if (entry.Shown) {
                entry.Shown = false;
                if (view is ViewBase) {
                    ((ViewBase)view).OnHide();
                }
            }
            view.SaveLayout();
            if (view is ViewBase) {
                ((ViewBase)view).ClearAll();
            }
            entry.Page.VisibleChanged -= new EventHandler(OnPageVisibleChanged);
            if (entry.Holder != null) {
                if (entry.Holder != holder) {
                    entry.Holder.Close();
                }
            } else {
                tabs.TabPages.Remove(entry.Page);
            }
            // The view of the selected tab comes to the front in place of the closed one.
            if (current == view) {
                SelectedTabToFront();
            }
            entry.Page.Dispose();
            if (!holdUpdates) {
                UpdateViews();
            }
        }

        /// <summary>
        /// Closes a browse view (its user's file list was dropped).
        /// </summary>
        public void CloseView(BrowseView view) {
            ViewEntry entry = Find(view);
            if (entry != null) {
                close(entry.Holder != null ? (Control)entry.Holder : entry.Page);
            }
        }

        /// <summary>
        /// Keeps a top-level window of the program in the Window menu while it is open, and
        /// closes it with the main window.
        /// </summary>
        public void RegisterForm(Form form) {
            forms.Add(form);
            form.Closed += new EventHandler(OnFormClosed);
        }

        private void OnFormClosed(object sender, EventArgs e) {
            forms.Remove(sender);
        }

        /// <summary>
        /// When the main window has closed, every view is closed as if its tab was, so views save
        /// their layout and sessions end, and the registered windows close.
        /// </summary>
        private void OnMainClosed(object sender, EventArgs e) {
            holdUpdates = true;
            foreach (ViewEntry entry in (ArrayList)entries.Clone()) {
                close(entry.Holder != null ? (Control)entry.Holder : entry.Page);
            }
            foreach (Form form in (ArrayList)forms.Clone()) {
                form.Close();
            }
        }
        #endregion

        #region Window menu and preferences.
        /// <summary>
        /// Adds an entry per open view (tabs in their order, then floating windows) and per
        /// registered window to menuButton; a click brings it forward.
        /// </summary>
        public void FillWindowMenu(ToolBarButtonItem menuButton) {
            for (int i = 0; i < tabs.TabPages.Count; i++) {
                ViewEntry entry = FindByContainer(tabs.TabPages[i]);
                if (entry != null) {
                    menuButton.MenuItems.Add(new WindowMenuItem(entry.Page.Title, ImageList, entry.Icon, entry.View));
                }
            }
            foreach (ViewEntry entry in entries) {
                if (entry.Holder != null) {
                    menuButton.MenuItems.Add(new WindowMenuItem(entry.Holder.Text, ImageList, entry.Icon, entry.View));
                }
            }
            foreach (Form form in forms) {
                menuButton.MenuItems.Add(new WindowMenuItem(form.Text, null, -1, form));
            }
        }

        /// <summary>
        /// Pushes the preferences into the main window (tray icon) and into every open view
        /// (images and emoticons, colours of the custom style).
        /// </summary>
        public void ApplyPreferences(PreferenceStore prefs) {
            mainForm.ApplyTrayMinimizeSetting();
            foreach (ViewEntry entry in entries) {
                entry.View.ApplyImageList(ImageList);
                ApplyStyle(entry.View, prefs);
            }
        }

        /// <summary>
        /// The custom style's colours when the user turned custom styles on, else the window
        /// colours.
        /// </summary>
        private static void ApplyStyle(ConnectionState view, PreferenceStore prefs) {
            Color fore = SystemColors.WindowText;
            Color back = SystemColors.Window;
            if (prefs.GetBool("UseCustomStyles", false)) {
                fore = Color.FromArgb(prefs.GetInt("Style.ForeColor", Int32.MinValue, Int32.MaxValue, Color.Black.ToArgb()));
                back = Color.FromArgb(prefs.GetInt("Style.BackColor", Int32.MinValue, Int32.MaxValue, Color.White.ToArgb()));
            }
            view.ApplyColors(fore, back);
        }
        #endregion

        #region Lookups.
        private ViewEntry Find(ConnectionState view) {
            foreach (ViewEntry entry in entries) {
                if (entry.View == view) {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// The entry whose tab page or floating window is container.
        /// </summary>
        private ViewEntry FindByContainer(Control container) {
            if (container == null) {
                return null;
            }
            foreach (ViewEntry entry in entries) {
                if (entry.Page == container || entry.Holder == container) {
                    return entry;
                }
            }
            return null;
        }
        #endregion
    }
}
