/*
 * Opens external pages. Line and Twitter build the same localized invite message from the user's
 * invite code and the download link, URL-escape it, and open it through an app scheme or a web
 * intent. Help opens the support guide, using an "_us" path when the system language isn't
 * Japanese. UpdateApp opens the store page.
 */
using UnityEngine;

namespace Obnedor
{
	public sealed class OpenWebPage
	{
		private const string URL_APP_DL = "http://www.puzzle-app.example/nsh/userguide/store.php";
		
		public static void Line()
		{
			var shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			// In the localized format, {0} receives the invite code and {1} the download link.
			string str = string.Format(Localization.Get("friend_invite_message"), shanghaiStatus.InviteCode, URL_APP_DL );
			var url = "line://msg/text/" + WWW.EscapeURL( str );
			Application.OpenURL( url );
		}
	
		public static void Twitter()
		{
			var shanghaiStatus = UserDataUtil.GetShanghaiStatus();
			string str = string.Format(Localization.Get("friend_invite_message"), shanghaiStatus.InviteCode, URL_APP_DL );
			var url = "https://twitter.com/intent/tweet?source=webclient&text=" + WWW.EscapeURL( str );
			Application.OpenURL( url );
		}
	
		public static void Help( string inquirycode )
		{
			bool isEng = false;
			if( !ObnedorTools.isSystemLanguageJapanese() )
			{
				isEng = true;
			}
						
			// {0} selects the language path and {1} carries the inquiry code.
			string url = string.Format( "http://www.puzzle-app.example/nsh{0}/userguide/top.php?support_usercode={1}",
			                           isEng ? "_us" : string.Empty, 
			                            inquirycode );
			Application.OpenURL( url );
		}
	
		public static void UpdateApp()
		{
			Application.OpenURL( "https://itunes.apple.com/jp/app/idAPP_STORE_ID?mt=8" );
		}
	}
}
