namespace App.HubConnect {
    /// <summary>
    /// The kind of view a ConnectionState renders, set once when AppContext opens it. A floating
    /// window is named after it ("HubHolder", ...), so each kind keeps its own window bounds.
    /// </summary>
    public enum DockState {
        NotSet,
        Hub,
        Message,
        Browse,
        Search,
        Connect
    }
}
