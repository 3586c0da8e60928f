/*
 * Writes the mod's lines to the game's log with a prefix, so each one is seen as the mod's.
 */
using Verse;

namespace Zalvilor.CritHit
{
	public static class MyLog
	{
		const string Prefix = "[Zalvilor.CritHit] ";

		public static void Message(string text) => Log.Message(Prefix + text);

		public static void Warning(string text) => Log.Warning(Prefix + text);
	}
}
