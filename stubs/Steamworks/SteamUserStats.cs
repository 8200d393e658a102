// Stand-in for the Steamworks client API (not Steam): records the achievements set and how often they were stored.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		public static readonly List<string> Achievements = new List<string>();
		public static readonly List<string> Stored = new List<string>();

		public static bool SetAchievement(string name)
		{
			if (!Achievements.Contains(name))
				Achievements.Add(name);
			return true;
		}

		public static bool StoreStats()
		{
			Stored.Clear();
			Stored.AddRange(Achievements);
			return true;
		}
	}
}
