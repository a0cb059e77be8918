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
namespace App.Hubs {
    public class SearchQuery {
        public SearchQuery(string text) { }
        public static string typeOfExtension(string extension) { throw new NotImplementedException(); }
        public void setSize(long size) { throw new NotImplementedException(); }
        public void setSizeRestrict(bool restrict) { throw new NotImplementedException(); }
        public void setAtMost(bool atMost) { throw new NotImplementedException(); }
        public void setType(int type) { throw new NotImplementedException(); }
        public int getType() { throw new NotImplementedException(); }
        public bool matches(ChatMessage result) { throw new NotImplementedException(); }
        public string toString() { throw new NotImplementedException(); }
        public string GetQueryText() { throw new NotImplementedException(); }
    }
}
