using System; 
using System.Drawing;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace App.HubConnect {
    /// <summary>
    /// Provides common properties and methods for DC's My UserView
    /// user controls.
    /// </summary>
    public abstract class ConnectionState : UserControl {
        /// <summary>
        /// Provides an UserControlLib.Form class to hold a user control
        /// within the MDI container form.
        /// </summary>
        public class DockHolder : Form {
            #region Contructors.
            /// <summary>
            /// Creates a new holder form object.
            /// </summary>
            /// <param name="vt">The dock state of this
            /// form window.</param>
            public DockHolder(DockState vt) {
                // This name will be used to track user window view settings.
                // The name of each view should be constant across all releases.
                // The name of each holder form should be unique.
                this.Name = vt.ToString() + "Holder";
                // Tell the form that it should offer key events to us first 
                // before reporting a user key event to the active control.
                this.KeyPreview = true;
                // Closing is raised from inside base.OnClosing, so HandleClosing runs before the
                // bounds are saved and before Cancel is read in OnClosing.
                this.Closing += new CancelEventHandler(HandleClosing);
            }
            #endregion

            #region Protected Methods.
            /// <summary>
            /// Event handler for key up events.  Used to
            /// toggle the dock state.
            /// </summary>
            /// <param name="k">KeyEventArgs containing the key
            /// that is being pressed.</param>
            protected override void OnKeyUp(KeyEventArgs k) {
                // Always call base.OnKeyUp() to let any
                // other handler do work.
                base.OnKeyUp(k);
                // Ctrl+D key combination will toggle the dock state.
                if (k.Control == true && k.Alt == false && k.Shift == false && k.KeyCode == Keys.D) {
                    AppContext.Shared.er(this);
                }
            }
            
            // DllImport from user32 dll is needed to customize the form's system menu.
            [DllImport("User32.dll", CharSet=CharSet.Auto)]
	        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
            [DllImport("User32.dll", CharSet = CharSet.Auto)]
	        public static extern bool InsertMenu(IntPtr hMenu, uint position, uint flags, int message, string title);

            /// <summary>
            /// WM_SYSCOMMAND carries the id of the chosen system menu item in WParam; WndProc
            /// compares it with the 1029 inserted in OnLoad.
            /// </summary>
            private const int WM_SYSCOMMAND = 0x112;
	        private const uint MF_STRING = 0x0;
	        /// <summary>
	        /// MF_BYPOSITION makes the position argument of InsertMenu a zero-based index, so
	        /// position 0 puts Dock first in the menu.
	        /// </summary>
	        private const uint MF_BYPOSITION = 0x400;
            
            protected override void OnLoad(EventArgs e) {
                // Always call base.OnLoad() to let any other
                // handler do work.
                base.OnLoad(e);
                
                // Restore the last position and size of the form.
                App.Hubs.DirectConnectApp.Shared.RestoreWindowBounds(this);
                
                // Get the system menu and add a Dock option.
                // This is only done at load time, a Closing handler restores
                // the default system menu.
                IntPtr hMenu = GetSystemMenu(this.Handle, false);
                // GetSystemMenu returns IntPtr.Zero when there is no system menu to edit; nothing
                // is inserted then.
                if (hMenu != IntPtr.Zero) {
		            // Add the new menu item
		            InsertMenu(hMenu, 0, MF_BYPOSITION, 1029, "Dock");
                }
            }

            protected override void WndProc(ref Message m) {
		        // 1029 must stay equal to the id passed to InsertMenu in OnLoad, or choosing Dock
		        // has no effect here.
		        if( (m.Msg == WM_SYSCOMMAND) && (int)m.WParam == 1029) {
                    // Dock makes the same call as Ctrl+D, and the message still goes on to
                    // base.WndProc below.
                    AppContext.Shared.er(this);
                }

                // Call the original Window Proc with remaining messages.
                base.WndProc(ref m);
            }
            
            // Restore the form's default system menu.
            protected void HandleClosing(object sender, CancelEventArgs e) {
                // Passing true resets the window menu to its default, which drops the Dock item;
                // the return value is not needed in that case.
                GetSystemMenu(this.Handle, true);
            }
            
            /// <summary>
            /// Event handler for closing events.
            /// </summary>
            /// <param name="c">CancelEventArgs class containing
            /// an event cancellation flag.</param>
            protected override void OnClosing(CancelEventArgs c) {
                // This raises Closing, so any handler, HandleClosing included, may set c.Cancel
                // before it is read below.
                base.OnClosing(c);
                // Minimized or maximized bounds are not saved, so RestoreWindowBounds gets back
                // the last normal size and position.
                if (WindowState == FormWindowState.Normal) {
                    // Remember last position and size.
                    App.Hubs.DirectConnectApp.Shared.SaveWindowBounds(this);
                }
                // Skipped when a Closing handler cancelled, since the form then stays open.
                if (c.Cancel == false) {
                    // Let the master know we have a user form closing.
                    AppContext.Shared.close(this);
                }
            }

            protected override void OnActivated(EventArgs e) {
                base.OnActivated(e);
                // Let the master know we are the active view.
                AppContext.Shared.ir(this);
            }
            #endregion
        }
        #region Data Members.
        /// <summary>
        /// A reference to the owning object
        /// responsible for working with
        /// this UserControl's state.
        /// </summary>
        private Object owner;
        /// <summary>
        /// Contains the dock state for this
        /// user interface control.
        /// </summary>
        private DockState dockState = DockState.NotSet;
        #endregion
        #region Contructors.
        /// <summary>
        /// Calls base constructor.  This exists because
        /// you cannot create UserControl types with
        /// parameterized constructors.
        /// </summary>
        protected ConnectionState() {
        }
        #endregion
        #region Public Methods.
        /// <summary>
        /// Restores the saved layout of this control.
        /// </summary>
        public abstract void RestoreLayout();
        /// <summary>
        /// The method saves settings and performs cleanup functions for this control.
        /// Called when the control is being removed.
        /// </summary>
        public abstract void SaveLayout();
        /// <summary>
        /// Resets image lists on user controls.  We want to
        /// use the large image lists in LargeButtons mode
        /// and the small image lists in SmallButtons mode.
        /// </summary>
        /// <param name="imageList">The apropriate image list</param>
        public abstract void ApplyImageList(ImageList imageList);
        /// <summary>
        /// The method gets the user name for this view.
        /// </summary>
        public abstract string RemoteUser {get;}
        /// <summary>
        /// Empty by default, so only views that need Reset or ApplyColors override them.
        /// </summary>
        public virtual void Reset() {}
        public virtual void ApplyColors(Color fore, Color back) {}
        /// <summary>
        /// Passes this view to the application context
        /// unless it is already its current view.
        /// </summary>
        public virtual void RequestDock(int dockMode) {
            // No call is made when AppContext.Shared.lr already refers to this same view.
            if(AppContext.Shared.CurrentConnection != this) {
                AppContext.Shared.FocusWindow(this, dockMode);
            }
        }
        #endregion
        #region Public Properties.
        /// <summary>
        /// A reference to the owning object
        /// responsible for working with
        /// this UserControl's state.
        /// </summary>
        public Object Owner {
            get {return owner;}
            set {owner = value;}
        }
        /// <summary>
        /// Allows user interface control to know what dock state
        /// it's assigned to render.
        /// </summary>
        public DockState DockState {
            get {return dockState;}
            // Only the first assignment away from NotSet is expected; assigning NotSet passes the
            // check and leaves the state open to be set again.
            set {
                // Only allow the dock state to be
                // set once.
                eb.AssertHelper.Assert(dockState == DockState.NotSet);
                dockState = value;
            }
        }
        /// <summary>
        /// Gets or sets the hub session associated
        /// with this view.
        /// </summary>
        public virtual App.Hubs.HubSession Context {
            // Views without a hub session keep these defaults: get returns null and set discards
            // the value, so callers must allow for null.
            get {
                // Default behavior.
                return null;
            }
            set {
                // Default behavior.
            }
        }
        #endregion
    }
}
