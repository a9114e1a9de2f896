// Stand-in for Prime31's Etcetera plugin for Android (Prime31): the settings of one local notification.
namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		public long secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;
		public string largeIcon;
		public string smallIcon;
		public bool sound = true;
		public bool vibrate = true;
		public int requestCode;
		public int cancelsNotificationId = -1;

		public AndroidNotificationConfiguration(long inSecondsFromNow, string inTitle, string inSubtitle, string inTickerText)
		{
			secondsFromNow = inSecondsFromNow;
			title = inTitle;
			subtitle = inSubtitle;
			tickerText = inTickerText;
		}
	}
}
