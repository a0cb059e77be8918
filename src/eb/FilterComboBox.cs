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
    public class FilterComboBox : Control {
        public FilterComboBox() { }
        public FilterComboBox(bool flag) { }
        public FilterComboBox.FilterItemCollection hg { get; set; }
        public FilterComboBox.FilterItem SelectedItem { get; set; }
        public int SelectedIndex { get; set; }
        public ImageList ImageList { get; set; }
        public IList Items { get; set; }
        public event EventHandler SelectionChanged;
        public event EventHandler tg;
        public void Sort() { throw new NotImplementedException(); }
        public void Remove(string text) { throw new NotImplementedException(); }
        public void Insert(int index, string text) { throw new NotImplementedException(); }
        public void Reset() { throw new NotImplementedException(); }
        public class FilterItem {
            public string Text { get; set; }
        }
        public class FilterItemCollection {
            public FilterComboBox.FilterItem add(string text) { throw new NotImplementedException(); }
            public FilterComboBox.FilterItem add(string text, int imageIndex) { throw new NotImplementedException(); }
            public FilterComboBox.FilterItem add(string text, ImageList images, int imageIndex) { throw new NotImplementedException(); }
            public void clear() { throw new NotImplementedException(); }
            public IList Children { get; set; }
        }
    }
}
