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
    public class PreferenceStore {
        public PreferenceStore(string directory, string defaultsFile, bool flag) { }
        public void Save() { throw new NotImplementedException(); }
        public bool GetBool(string key, bool defaultValue) { throw new NotImplementedException(); }
        public void SetBool(string key, bool value) { throw new NotImplementedException(); }
        public string GetString(string key, string defaultValue) { throw new NotImplementedException(); }
        public void SetString(string key, string value) { throw new NotImplementedException(); }
        public int GetInt(string key, int min, int max, int defaultValue) { throw new NotImplementedException(); }
        public void SetInt(string key, int value) { throw new NotImplementedException(); }
        public long getLong(string key, long min, long max, long defaultValue) { throw new NotImplementedException(); }
        public void putLong(string key, long value) { throw new NotImplementedException(); }
    }
}
