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
    public abstract class ViewBase : ConnectionState {
        public override void RestoreLayout() { throw new NotImplementedException(); }
        public override void SaveLayout() { throw new NotImplementedException(); }
        public override void ApplyImageList(ImageList imageList) { throw new NotImplementedException(); }
        public override string RemoteUser { get { throw new NotImplementedException(); } }
        public virtual void Reload() { throw new NotImplementedException(); }
        public virtual void FocusInput() { throw new NotImplementedException(); }
        public virtual void ClearAll() { throw new NotImplementedException(); }
        public virtual string CurrentNick { get; set; }
        public virtual void OnShow() { throw new NotImplementedException(); }
        public virtual void OnHide() { throw new NotImplementedException(); }
        public virtual void OnNavigate() { throw new NotImplementedException(); }
        public virtual void ApplyImages(ImageList imageList) { throw new NotImplementedException(); }
        public virtual string Title { get; set; }
        public void SetIcon(int imageIndex) { throw new NotImplementedException(); }
    }
}
