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
    public class UdpSocket {
        public UdpSocket(SocketListener listener) { }
        public void Bind(int port, bool flag) { throw new NotImplementedException(); }
        public int port() { throw new NotImplementedException(); }
        public int Poll() { throw new NotImplementedException(); }
        public void Send(string host, ushort port, string data) { throw new NotImplementedException(); }
    }
}
