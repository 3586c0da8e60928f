/*
 * Pushes the saved settings' base values into the crit stat defs once, at game startup.
 */
using Verse;

namespace Zalvilor.CritHit
{
	[StaticConstructorOnStartup]
	internal static class Bootstrap
	{
		static Bootstrap()
		{
			// Apply settings base values as early as possible
			Config.ApplyStatBaseValues();
		}
	}
} 
