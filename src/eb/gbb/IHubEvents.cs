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
namespace eb.gbb {
    public abstract class IHubEvents {
        public abstract void OnConnected();
        public abstract void OnDisconnected();
        public abstract void OnRedirected(string address);
        public abstract void ShowSystemMessage(string text);
        public abstract void OnNameChanged(string name);
        public abstract void OnUserJoined(jk.UserInfo user);
        public abstract void OnUserLeft(jk.UserInfo user);
        public abstract void SyncUsers(Hashtable current);
        public abstract void OnUserUpdated(jk.UserInfo user);
        public abstract void OnSearchResponse(ChatMessage response);
        public abstract void OnChatMessage(ChatMessage message);
        public abstract void OnPrivateMessage(ChatMessage message);
        public abstract void OnPasswordRequired(string hubTitle, string defaultPassword);
        public abstract void OnOperatorGranted();
        public abstract void OnOperatorRevoked();
        public abstract int CountUsersByFlags(int options);
    }
}
