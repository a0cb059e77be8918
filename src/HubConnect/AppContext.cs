// Temporary skeleton (build scaffolding): replaced by the real code.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml;
using jk;
using eb;
using App.Hubs;
using App.HubConnect;
using App.Hubs.Lists;
using AppContext = App.HubConnect.AppContext;
namespace App.HubConnect {
    public class AppContext {
        public AppContext(MainLayout mainForm, wbb.Magic.Controls.TabControl viewTabs) { }
        public static AppContext Shared { get; set; }
        public MainLayout MainForm { get; set; }
        public ImageList ImageList { get; set; }
        public ConnectionState CurrentConnection { get; set; }
        public static int zdb { get; set; }
        public static int leb(Image image, char[][] overlay) { throw new NotImplementedException(); }
        public static int oeb(Image image) { throw new NotImplementedException(); }
        public HubView mfb(int handle) { throw new NotImplementedException(); }
        public void mgb(int handle, string title) { throw new NotImplementedException(); }
        public int AddHubTab(string address) { throw new NotImplementedException(); }
        public int AddBrowserTab(string user) { throw new NotImplementedException(); }
        public int AddPrivateTab(string user) { throw new NotImplementedException(); }
        public int CreateTabPage(string caption) { throw new NotImplementedException(); }
        public SearchView createSearchTab(int handle) { throw new NotImplementedException(); }
        public void setSearchTabName(int handle, string name) { throw new NotImplementedException(); }
        public BrowseView CreateView(int handle) { throw new NotImplementedException(); }
        public void CreateView(string name) { throw new NotImplementedException(); }
        public void CloseView(BrowseView view) { throw new NotImplementedException(); }
        public ConnectionState GetView(int handle) { throw new NotImplementedException(); }
        public void ApplyPreferences(jk.PreferenceStore prefs) { throw new NotImplementedException(); }
        public void er(Form holder) { throw new NotImplementedException(); }
        public void close(Control holder) { throw new NotImplementedException(); }
        public void FillWindowMenu(bd.bg.ToolBarButtonItem menuButton) { throw new NotImplementedException(); }
        public void ir(Form holder) { throw new NotImplementedException(); }
        public void FocusWindow(ConnectionState view, int dockMode = 0) { throw new NotImplementedException(); }
        public void RegisterForm(Form form) { throw new NotImplementedException(); }
        public void FloatTab(wbb.Magic.Controls.TabPage page) { throw new NotImplementedException(); }
    }
}
