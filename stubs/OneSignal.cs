// Stand-in for the OneSignal push service: no notifications come here.
using System.Collections.Generic;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
	public static void Init(string appId, string googleProjectNumber, NotificationReceived handler) { }
}
