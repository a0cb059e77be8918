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
namespace eb {
    public class ChatRichTextBox : RichTextBox {
        public Color BorderColor { get; set; }
        public Hashtable IconCollection { get; set; }
        public event LinkClickHandler Navigate;
        public void AddTypedLink(ChatRichTextBox.ChatLinkStyle style) { throw new NotImplementedException(); }
        public void AppendTimeStamp(string text) { throw new NotImplementedException(); }
        public void AppendChatLine(string text) { throw new NotImplementedException(); }
        public class ChatLinkStyle {
            public ChatLinkStyle(string type, Regex pattern, Font font) { }
        }
    }
}
