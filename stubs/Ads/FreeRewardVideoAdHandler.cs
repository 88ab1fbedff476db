// Stand-in for the rewarded video ad service (FreeRewardVideoAdHandler). There is no ad service
// here: it shows no ad, gives no reward, and says so on the console.
using System;

public static class FreeRewardVideoAdHandler
{
	public static void showVideoRewardAd()
	{
		Console.WriteLine("FreeRewardVideoAdHandler: no ad service here; no ad shown, no reward given");
	}
}
