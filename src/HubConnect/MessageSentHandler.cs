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
namespace App.HubConnect {
    public delegate void MessageSentHandler(HubView from, string text);
}
