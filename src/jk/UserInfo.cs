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
    public class UserInfo {
        public UserInfo(string name) { }
        public string getName() { throw new NotImplementedException(); }
        public string asc() { throw new NotImplementedException(); }
        public long bsc() { throw new NotImplementedException(); }
        public string csc() { throw new NotImplementedException(); }
        public string dsc() { throw new NotImplementedException(); }
        public bool esc() { throw new NotImplementedException(); }
        public bool ksc() { throw new NotImplementedException(); }
        public bool lsc() { throw new NotImplementedException(); }
        public bool msc() { throw new NotImplementedException(); }
        public bool nsc() { throw new NotImplementedException(); }
        public bool osc() { throw new NotImplementedException(); }
        public void SetName(string name) { throw new NotImplementedException(); }
        public void SetConnectionType(string connection) { throw new NotImplementedException(); }
        public void SetEmail(string email) { throw new NotImplementedException(); }
        public void SetDescription(string description) { throw new NotImplementedException(); }
        public void SetSpeed(string speed) { throw new NotImplementedException(); }
        public bool IsPassive() { throw new NotImplementedException(); }
        public void SetPassive(bool passive) { throw new NotImplementedException(); }
        public bool IsFirewalled() { throw new NotImplementedException(); }
        public void SetFirewalled(bool firewalled) { throw new NotImplementedException(); }
        public bool IsAway() { throw new NotImplementedException(); }
        public void SetAway(bool away) { throw new NotImplementedException(); }
    }
}
