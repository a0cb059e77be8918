/*
 * Holds user-interface text as public static fields that are not readonly, so any code can
 * reassign them at run time and none of these strings is a fixed constant.
 */
using System;
namespace App.HubConnect
{
	public class UiStrings
	{
		public static string HelpUrl = "http://www.help.example/?Page=Help&Version=1.0";
		public static string ConnectFirstMessage = "Please connect before searching.";
		/// <summary>
		/// Number words from zero through ten, one field each.
		/// </summary>
		public static string ZeroLabel = "zero";
		public static string OneLabel = "one";
		public static string TwoLabel = "two";
		public static string ThreeLabel = "three";
		public static string FourLabel = "four";
		public static string FiveLabel = "five";
		public static string SixLabel = "six";
		public static string SevenLabel = "seven";
		public static string EightLabel = "eight";
		public static string NineLabel = "nine";
		public static string TenLabel = "ten";
		public static string ExitDirectConnectTitle = "Exit Direct Connect";
		/// <summary>
		/// The prefix ends with a space and each suffix starts with one, so joining them around a
		/// count reads correctly, e.g. "You have " + "2" + " active transfers. Are you sure you
		/// want to exit?".
		/// </summary>
		public static string YouHavePrefix = "You have ";
		public static string SingleTransferExitSuffix = " active transfer. Are you sure you want to exit?";
		public static string MultipleTransfersExitSuffix = " active transfers. Are you sure you want to exit?";
		public static string OneHubPerSlotWarning = "You may only connect to one hub per upload slot.";
		public static string MinimizeLabel = "Minimize";
		public static string RedirectReasonTitle = "Redirect Reason";
		/// <summary>
		/// Ends with a space, and the question mark is a separate field, so text placed between
		/// them yields something like "Why are you redirecting &lt;name&gt;?".
		/// </summary>
		public static string RedirectReasonPrefix = "Why are you redirecting ";
		public static string RedirectQuestionMark = "?";
		public static string RedirectAddressTitle = "Redirect Address";
		public static string RedirectAddressPrompt = "Where would you like you redirect the user to?";
		public static string KickReasonTitle = "Kick Reason";
		/// <summary>
		/// Uses the same split into a prefix and a separate question mark as the redirect reason.
		/// </summary>
		public static string KickReasonPrefix = "Why are you kicking ";
		public static string KickQuestionMark = "?";
		public static string SearchLabel = "Search";
		public static string MoveToBottomLabel = "Move To Bottom";
		public static string MoveToTopLabel = "Move To Top";
		public static string MoveUpLabel = "Move Up";
		public static string MoveDownLabel = "Move Down";
		public static string BrowseLabel = "Browse";
		public static string EmailLabel = "Email";
		public static string GrantSlotLabel = "Grant Slot";
		public static string sMessage = "Message";
		public static string OpenMessageLogLabel = "Open Message Log";
		public static string CloseLabel = "Close";
		public static string FloatLabel = "Float";
		public static string ExitLabel = "Exit";
		public static string PullLeftLabel = "Pull Left";
		public static string PushRightLabel = "Push Right";
		public static string ReconnectLabel = "Reconnect";
		public static string SortLabel = "Sort";
		/// <summary>
		/// Ends with a space so that whatever is appended is set apart.
		/// </summary>
		public static string FinishedDownloadingPrefix = "Finished downloading ";
		public static string AddToFavoritesLabel = "Add to Favorites";
		public static string ShowStatsLabel = "Show Stats";
	}
}
