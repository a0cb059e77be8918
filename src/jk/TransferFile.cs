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
    public class TransferFile {
        public string ixc() { throw new NotImplementedException(); }
        public bool cad() { throw new NotImplementedException(); }
        public bool kzc() { throw new NotImplementedException(); }
        public long nyc() { throw new NotImplementedException(); }
        public bool sxc() { throw new NotImplementedException(); }
        public long nxc() { throw new NotImplementedException(); }
        public string lxc() { throw new NotImplementedException(); }
        public string mxc() { throw new NotImplementedException(); }
        public bool syc() { throw new NotImplementedException(); }
        public string tyc() { throw new NotImplementedException(); }
        public bool uyc() { throw new NotImplementedException(); }
        public string GetLocalPath() { throw new NotImplementedException(); }
        public long GetSize() { throw new NotImplementedException(); }
    }
}
