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
    public class HubUrl {
        public static HubUrl parseURL(string url) { throw new NotImplementedException(); }
        public string address() { throw new NotImplementedException(); }
        public string user() { throw new NotImplementedException(); }
        public string file() { throw new NotImplementedException(); }
        public string vars(string name) { throw new NotImplementedException(); }
        public string URL() { throw new NotImplementedException(); }
    }
}
