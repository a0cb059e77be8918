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
        public static void Initialize(string configDirectory, string defaultDownloadDirectory) { throw new NotImplementedException(); }
        public static void SetClient(AppSettings.ClientBase client) { throw new NotImplementedException(); }
        public static void SetPreferences(PreferenceStore prefs) { throw new NotImplementedException(); }
        public static void SaveSettings() { throw new NotImplementedException(); }
        public static PreferenceStore GetPreferences() { throw new NotImplementedException(); }
        public static string PreferencesDirectory() { throw new NotImplementedException(); }
        public static string TransfersFile() { throw new NotImplementedException(); }
        public static Hashtable LoadTransferDirs(string path) { throw new NotImplementedException(); }
        public static void SaveTransferDirs(string path, Hashtable dirs) { throw new NotImplementedException(); }
        public static string DefaultCompletedDir() { throw new NotImplementedException(); }
        public static string DefaultDownloadDirectory() { throw new NotImplementedException(); }
        public static string ild() { throw new NotImplementedException(); }
        public static string fqb() { throw new NotImplementedException(); }
        public static string GetLogFolder() { throw new NotImplementedException(); }
        public abstract class ClientBase {
            public abstract void ReportAssertion(string message);
            public abstract void HandleUserEvent(string user, string hubTitle, string address);
            public abstract string GetStatusText();
            public abstract void ShowBrowser(AppSettings.SearchTree tree, string user);
        }

    }
}
