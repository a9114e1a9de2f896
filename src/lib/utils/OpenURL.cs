/*
 * Every helper ends in OpenURLScheme, which ignores a null or empty URL. Each page helper builds a
 * non-empty URL even for an empty name, so Application.OpenURL always gets an address there.
 */
using UnityEngine;

namespace lib.utils
{
	// Opens web pages and the social pages of a user.
	public static class OpenURL
	{
		public static void OpenURLScheme(string inUrl)
		{
			if (!string.IsNullOrEmpty(inUrl))
			{
				Application.OpenURL(inUrl);
			}
		}

		public static void OpenTwitterUserPage(string inUserName)
		{
			// The name is appended as given, so an empty name opens the site's home page.
			OpenURLScheme("https://twitter.com/" + inUserName);
		}

		public static void OpenInstagramUserPage(string inUserName)
		{
			OpenURLScheme("https://www.instagram.com/" + inUserName + "/");
		}

		public static void OpenFacebookNote(string inNoteId)
		{
			OpenURLScheme("https://www.facebook.com/notes/" + inNoteId);
		}

		public static void OpenFacebookPage(string inPageId)
		{
			OpenURLScheme("https://www.facebook.com/" + inPageId);
		}
	}
}
