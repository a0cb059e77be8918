using System;
using System.Windows.Forms;

namespace App.HubConnect {
    /// <summary>
    /// Base of the views that AppContext opens with their own hooks: the hub view, the private
    /// message view and the Connect view. AppContext calls Reload once the view is placed,
    /// OnShow and OnHide when it comes into sight (its tab is selected or it floats) and leaves
    /// it, OnNavigate and FocusInput when it is brought forward, and ClearAll when it closes.
    /// Each hook does nothing unless a view overrides it.
    /// </summary>
    public abstract class ViewBase : ConnectionState {
        #region Contructors.
        protected ViewBase() {
        }
        #endregion
        #region ConnectionState members.
        /// <summary>
        /// These views restore their layout in Reload.
        /// </summary>
        public override void RestoreLayout() {
        }
        /// <summary>
        /// These views save their layout as it changes.
        /// </summary>
        public override void SaveLayout() {
        }
        /// <summary>
        /// Passes the image list to ApplyImages.
        /// </summary>
        public override void ApplyImageList(ImageList imageList) {
            ApplyImages(imageList);
        }
        /// <summary>
        /// The nick the view points at (CurrentNick), read as the selected user of the view in
        /// front.
        /// </summary>
        public override string RemoteUser {
            get { return CurrentNick; }
        }
        #endregion
        #region Hooks.
        /// <summary>
        /// Sets the view up once it is placed in its tab or window.
        /// </summary>
        public virtual void Reload() {
        }
        /// <summary>
        /// Puts the keyboard focus where the user types.
        /// </summary>
        public virtual void FocusInput() {
        }
        /// <summary>
        /// Lets go of what the view holds when it closes.
        /// </summary>
        public virtual void ClearAll() {
        }
        /// <summary>
        /// The nick the view points at, or null.
        /// </summary>
        public virtual string CurrentNick {
            get { return null; }
        }
        public virtual void OnShow() {
        }
        public virtual void OnHide() {
        }
        /// <summary>
        /// The view is being brought forward.
        /// </summary>
        public virtual void OnNavigate() {
        }
        public virtual void ApplyImages(ImageList imageList) {
        }
        /// <summary>
        /// The caption of the view's tab or window; null lets AppContext choose it.
        /// </summary>
        public virtual string Title {
            get { return Text; }
        }
        #endregion
        #region Public Methods.
        /// <summary>
        /// Sets the icon of the view's tab or window to an index of the shared image list.
        /// </summary>
        public void SetIcon(int imageIndex) {
            AppContext.Shared.SetIcon(this, imageIndex);
        }
        #endregion
    }
}
