// Stand-in for Prime31's Etcetera plugin for Android (Prime31): local notifications are kept in memory in ScheduledNotifications.
using System.Collections.Generic;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static readonly List<AndroidNotificationConfiguration> ScheduledNotifications = new List<AndroidNotificationConfiguration>();

		public static int scheduleNotification(AndroidNotificationConfiguration inConfiguration)
		{
			ScheduledNotifications.Add(inConfiguration);
			return inConfiguration.requestCode;
		}

		public static void cancelAllNotifications()
		{
			ScheduledNotifications.Clear();
		}
	}
}
