/*
 * Flags set by the debug actions. ForceNextCrit is read and cleared by CritResolver.Roll.
 */
namespace Zalvilor.CritHit.Core
{
	public static class DebugFlags
	{
		public static bool ForceNextCrit;
	}
}
