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
    public class HubClient {
        public static HubClient.UserStatus FindUserStatus(string user) { throw new NotImplementedException(); }
        public HubClient(eb.gbb.IHubEvents events, UserInfo localUser, ConnectionOptions options) { }
        public static void ShutdownAll() { throw new NotImplementedException(); }
        public void connect(HubAddress address) { throw new NotImplementedException(); }
        public int wsc() { throw new NotImplementedException(); }
        public UserInfo rn() { throw new NotImplementedException(); }
        public void xn(string user, string text) { throw new NotImplementedException(); }
        public void otc() { throw new NotImplementedException(); }
        public void muc(string password) { throw new NotImplementedException(); }
        public string puc(bool flag) { throw new NotImplementedException(); }
        public string ruc(bool flag) { throw new NotImplementedException(); }
        public bool uuc() { throw new NotImplementedException(); }
        public void jqc(string text) { throw new NotImplementedException(); }
        public void avc(UserInfo user) { throw new NotImplementedException(); }
        public void dvc(string user) { throw new NotImplementedException(); }
        public void btc(string user) { throw new NotImplementedException(); }
        public void fvc(SearchQuery query) { throw new NotImplementedException(); }
        public void tvc(string user) { throw new NotImplementedException(); }
        public void uvc(string user, string address, string reason) { throw new NotImplementedException(); }
        public void wvc(string user, string message) { throw new NotImplementedException(); }
        public class UserStatus {
            public long time;
            public string Location { get; set; }
            public string Description { get; set; }
        }
    }
}
