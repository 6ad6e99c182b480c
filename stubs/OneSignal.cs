// Stand-in for the OneSignal push service: no notifications come here.
public static class OneSignal
{
	public static void Init(string appId, string googleProjectNumber, System.Delegate handler) { }
}
