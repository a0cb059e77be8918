/*
 * Keeps one private-message view for each pair of hub session and remote user, stored in a
 * two-level table keyed first by session and then by user name. DeliverMessage and ShowView go
 * through get_wrapper, which opens a private tab the first time a pair is seen. NotifyUser,
 * NotifyMessage and CloseViews walk one session's views through destroy_and_hide. Removing a view
 * drops its user entry, drops the session entry once it is empty, and resets the view. The single
 * instance must be constructed before Shared is read.
 */
using System;
using System.Collections;

using jk;
using eb;
using App.HubConnect;
using AppContext = App.HubConnect.AppContext;

namespace App.Hubs {
public class ChatViewManager
{
    public static ChatViewManager Shared
    {
	get
	{
	    AssertHelper.Assert( !(s_shared == null), "No shared instance exists" );
	    return s_shared;
	}
    }
    
    public ChatViewManager()
    {
	// A second construction fails this assertion; the constructor publishes itself as Shared only
	// after the table exists.
	AssertHelper.Assert( s_shared == null );
	
	m_hash = new Hashtable( 0 );
	
	s_shared = this;
    }
    
    public void DeliverMessage( HubSession client, ChatMessage message )
    {
	// Field 1 of the message is used as the remote user key, so a message from a user with no view
	// yet opens a new private tab.
	MessageView view = get_wrapper
	    ( client, message.getField(1) );
	
	view.AppendLastMessage( message );
    }
    
    public void NotifyUser( HubSession client, string user ) {
	destroy_and_hide( client, null, user, false );
    }
    
    public void NotifyMessage( HubSession client, string text ) {
	destroy_and_hide( client, text, null, false );
    }
    
    public void CloseViews( HubSession client )
    {
	destroy_and_hide( client, null, null, true );
    }
    
    public void UnregisterView( MessageView view )
    { remove_wrapper( view ); }

    public void ShowView( HubSession client, string user )
    {
	MessageView view = get_wrapper( client, user );
	AppContext.Shared.FocusWindow( view );
    }
    
    private IEnumerator clients_other_users( HubSession client )
    {
	if ( m_hash.ContainsKey( client ) )
	{
	    // An unknown session yields an empty enumerator, so destroy_and_hide simply loops zero
	    // times.
	    return ((Hashtable) m_hash[client]).Values.GetEnumerator();
	}
	else
	{
	    return new ArrayList().GetEnumerator();
	}
    }
    
    private void destroy_and_hide( HubSession client, string text,
				  string user, bool remove )
    {
	// Views are collected first and removed after the loop, because removing from the inner table
	// while its Values enumerator is live would invalidate the enumerator.
	ArrayList to_remove = new ArrayList( 0 );
	IEnumerator iter = clients_other_users( client );
	
	while ( iter.MoveNext() )
	{
	    MessageView view = (MessageView) iter.Current;
	    
	    // A null user matches every view of the session; otherwise only the view whose RemoteUser
	    // equals it.
	    if ( user == null || ( view.RemoteUser != null &&
				  view.RemoteUser.Equals(user) ) ) {
		if ( text != null ) {
		    view.AppendMessage( text );
		}
		
		view.ClearConnection();
		
		if ( remove ) {
		    to_remove.Add( view );
		}
	    }
	}
	
	iter = to_remove.GetEnumerator();
	
	while ( iter.MoveNext() )
	{
	    remove_wrapper( (MessageView) iter.Current );
	}
    }
    
    private MessageView get_wrapper( HubSession client, string user )
    {
	if ( !m_hash.ContainsKey(client) )
	{
	    m_hash[client] = new Hashtable();
	}
	
	Hashtable views = (Hashtable) m_hash[client];
	
	if ( !views.ContainsKey(user) )
	{
	    int tab = AppContext.Shared.AddPrivateTab( user );
	    MessageView view = (MessageView) AppContext.Shared
				.GetView( tab );

	    view.Context = client;
	    view.RemoteUser = user;
	    views[user] = view;
	}
	
	return (MessageView) views[user];
    }
    
    private void remove_wrapper( MessageView view )
    {
	if ( view.Context != null && view.RemoteUser != null &&
	    m_hash.ContainsKey( view.Context ) )
	{
	    Hashtable views = (Hashtable) m_hash[view.Context];
	    
	    if ( views.ContainsKey( view.RemoteUser ) )
	    {
		views.Remove( view.RemoteUser );
	    }
	    
	    // Emptied session tables are dropped so m_hash holds only sessions that still have views.
	    if ( views.Count == 0 )
	    {
		m_hash.Remove( view.Context );
	    }
	}
	
	view.ResetView();
    }
    
    /// <summary>
    /// Maps each HubSession to a Hashtable of user name to MessageView.
    /// </summary>
    private Hashtable m_hash;
    private static ChatViewManager s_shared = null;
}

} // end of App.Hubs namespace
