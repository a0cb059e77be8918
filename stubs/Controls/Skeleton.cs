// Temporary skeleton (build scaffolding): replaced by the real code.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml;
namespace bd.ed {
    public class ActionButton : Button {
        public bool DrawBorder { get; set; }
        public bool nh() { throw new NotImplementedException(); }
        public void tj(bool searching) { throw new NotImplementedException(); }
    }
}
namespace bd.ed {
    public class ColoredCheckBox : CheckBox {
        public Color yi { get; set; }
    }
}
namespace bd.ed {
    public class ComboBoxBase : ComboBox, bd.ed.IBorderable {
        public ComboBoxBase() { }
        public ComboBoxBase(bool autoSelect) { }
        public void uh() { } public void ResetSelection() { } public void BeginHistoryUpdate() { } public void EndHistoryUpdate() { }
        Color bd.ed.IBorderable.BorderColor { set { } }
    }
}
namespace bd.bg {
    public class ClickableMenuItem : MenuItem {
        public ClickableMenuItem() { }
        public ClickableMenuItem(string text, EventHandler onClick) { }
        public ClickableMenuItem(string text, ImageList images, int imageIndex, Shortcut shortcut, EventHandler onClick) { }
        public Image Icon { get; set; }
        public ImageList ImageList { get; set; }
        public int ImageIndex { get; set; }
        public EventHandler ClickHandler { get; set; }
        public Color TransparentColor { get; set; }
        public string Description { get; set; }
    }
}
namespace bd.bg {
    public class ToolBarButtonItem : Component {
        public ToolBarButtonItem() { }
        public ToolBarButtonItem(string text) { }
        public ToolBarButtonItem(App.HubConnect.ToolBarButtonStyle style, Control comboBox) { }
        public ToolBarButtonItem(string text, EventHandler clickHandler, Keys shortcut, string toolTip, int imageIndex) { }
        public bool Checked { get; set; }
        public EventHandler ClickHandler { get; set; }
        public Control ComboBox { get; set; }
        public bool Dropped { get; set; }
        public bool Enabled { get; set; }
        public Image Image { get; set; }
        public int ImageIndex { get; set; }
        public int Index { get; set; }
        public Keys Shortcut { get; set; }
        public App.HubConnect.ToolBarButtonStyle Style { get; set; }
        public object Tag { get; set; }
        public string Text { get; set; }
        public bd.ke.GroupToolBarControl ToolBar { get; set; }
        public string ToolTip { get; set; }
        public bool Visible { get; set; }
        public Menu.MenuItemCollection MenuItems { get; set; }
        public event EventHandler Click;
        public event EventHandler DropDown;
    }
}
namespace bd.ke {
    public class ContextMenuControl : ContextMenu {
        public ContextMenuControl(bd.Collections.MenuItemList items) { }
    }
}
namespace bd.ke {
    public class GroupToolBarControl : Control {
        public ToolBarAppearance Appearance { get; set; }
        public ImageList ImageList { get; set; }
        public ArrayList Items { get; set; }
    }
}
namespace bd.ke {
    public class RebarControl : Control {
        public ArrayList Bands { get; set; }
    }
}
namespace bd.Collections {
    public class MenuItemList : CollectionBase {
        public int Add(bd.bg.ClickableMenuItem item) { throw new NotImplementedException(); }
    }
}
namespace bd.General {
    public static class SkinColors {
        public static Color MainFormBackColor { get; set; }
    }
}
namespace wbb.Magic.Controls {
    public class TabControl : Control {
        public TabControl.VisualAppearance Appearance { get; set; }
        public bool HotTrack { get; set; }
        public bool Multiline { get; set; }
        public int TabMargin { get; set; }
        public Color TabPageInactiveBackground { get; set; }
        public bool MinimalDrawingPerformance { get; set; }
        public TabPage SelectedTab { get; set; }
        public int SelectedIndex { get; set; }
        public TabPageCollection TabPages { get; set; }
        public ImageList ImageList { get; set; }
        public TabPage TabPageFromPoint(Point point) { throw new NotImplementedException(); }
        public bool ShowClose { get; set; }
        public bool tnb { get; set; }
        public bool unb { get; set; }
        public bool vnb { get; set; }
        public bool wnb { get; set; }
        public event EventHandler ClosePressed;
        public enum VisualAppearance {
            MultiDocument,
        }
    }
}
namespace wbb.Magic.Controls {
    public class TabPage : Panel {
        public string Title { get; set; }
        public int ImageIndex { get; set; }
        public ImageList ImageList { get; set; }
        public bool Selected { get; set; }
    }
}
namespace wbb.Magic.Controls {
    public class TabPageCollection {
        public int Count { get; set; }
        public TabPage this[int index] { get { throw new NotImplementedException(); } }
        public void BeginUpdate() { throw new NotImplementedException(); }
        public void EndUpdate() { throw new NotImplementedException(); }
        public void Add(TabPage page) { throw new NotImplementedException(); }
        public void AddRange(TabPage[] pages) { throw new NotImplementedException(); }
        public void Insert(int index, TabPage page) { throw new NotImplementedException(); }
        public void Remove(TabPage page) { throw new NotImplementedException(); }
        public void Clear() { throw new NotImplementedException(); }
        public bool Contains(TabPage page) { throw new NotImplementedException(); }
    }
}
namespace AxSHDocVw {
    public class AxWebBrowser : Control, System.ComponentModel.ISupportInitialize {
        public AxWebBrowser() { }
        public void BeginInit() { } public void EndInit() { } public AxHost.State OcxState { get; set; } public Control ContainingControl { get; set; }
        public virtual void Navigate(string URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers) { throw new NotImplementedException(); }
    }
}
namespace trb {
    public class FolderBrowserDialog : Component {
        public bool vrb { get; set; }
        public string DirectoryPath { get; set; }
        public DialogResult ShowDialog() { throw new NotImplementedException(); }
    }
}
namespace bd.ed { public interface IBorderable { System.Drawing.Color BorderColor { set; } } }
namespace App.HubConnect { public enum ToolBarButtonStyle { Separator, Button, PushButton, DropDownCombo, ComboBox } }
