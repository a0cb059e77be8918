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
namespace jk {
    public static partial class AppSettings {
        public static object ShareDatabase() { throw new NotImplementedException(); }
        public static string InferSpeed(Hashtable dirs) { throw new NotImplementedException(); }
        public static int tqb(string folder, int windowHandle) { throw new NotImplementedException(); }
        public class SearchTree {
            public static AppSettings.SearchTree CopyFolders(AppSettings.SearchTree tree) { throw new NotImplementedException(); }
            public AppSettings.SearchTree getParent() { throw new NotImplementedException(); }
            public AppSettings.SearchTree GetOriginal() { throw new NotImplementedException(); }
            public string getName() { throw new NotImplementedException(); }
            public string GetPath() { throw new NotImplementedException(); }
            public long GetSize() { throw new NotImplementedException(); }
            public bool IsDirectory() { throw new NotImplementedException(); }
            public class ChildEnumerator {
                public ChildEnumerator(AppSettings.SearchTree parent) { }
                public bool MoveNext() { throw new NotImplementedException(); }
                public AppSettings.SearchTree Current() { throw new NotImplementedException(); }
                public bool dir() { throw new NotImplementedException(); }
            }
        }
    }
}
