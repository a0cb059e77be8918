namespace App.HubConnect {
    /// <summary>
    /// Raised by a hub view with the chat line the user typed.
    /// </summary>
    public delegate void MessageSentHandler(HubView from, string text);
}
