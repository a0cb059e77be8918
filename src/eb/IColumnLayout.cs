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
    public class IColumnLayout : ListView {
        public Color BorderColor { get; set; }
        public event EventHandler SelectionChanged;
        public void SuspendRedraw() { throw new NotImplementedException(); }
        public void ResumeRedraw() { throw new NotImplementedException(); }
        public string Serialize() { throw new NotImplementedException(); }
        public void ApplySerialized(string info) { throw new NotImplementedException(); }
        public void ApplyWidths(Hashtable widths) { throw new NotImplementedException(); }
        public void csb() { throw new NotImplementedException(); }
        public void gbd() { throw new NotImplementedException(); }
        public void SelectItem(string text) { throw new NotImplementedException(); }
        public IColumnLayout.ListItemComparer ItemComparer { get; set; }
        public event EventHandler OnRefresh;
        public class ListItemComparer : System.Collections.IComparer {
            public ListItemComparer(IColumnLayout layout) { }
            protected virtual int CompareItems(object a, object b) { throw new NotImplementedException(); }
            protected int SortColumn { get; set; }
            protected bool xkd;
            protected void ykd(int column) { throw new NotImplementedException(); }
            int System.Collections.IComparer.Compare(object a, object b) { return CompareItems(a, b); }
            protected int CompareNumbers(long a, long b) { throw new NotImplementedException(); }
            protected int CompareText(object a, object b) { throw new NotImplementedException(); }
        }
    }
}
