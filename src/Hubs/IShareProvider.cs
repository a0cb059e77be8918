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
    public abstract class IShareProvider {
        public abstract void SearchResult(ChatMessage result);
        public abstract void NotifyUserActivity(string user, long time);
    }
}
