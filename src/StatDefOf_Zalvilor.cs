/*
 * Looks up the mod's three crit stat defs by def name. Each property is null when its def is
 * missing, which CritResolver checks before it reads any stat.
 */
using RimWorld;
using Verse;

namespace Zalvilor.CritHit.Core
{
	public static class StatDefOf_Zalvilor
	{
		public static StatDef CriticalHitChance => DefDatabase<StatDef>.GetNamed("Zalvilor_CriticalHitChance", false);
		public static StatDef CriticalHitDodge => DefDatabase<StatDef>.GetNamed("Zalvilor_CriticalHitDodge", false);
		public static StatDef CriticalHitDamageFactor => DefDatabase<StatDef>.GetNamed("Zalvilor_CriticalHitDamageFactor", false);
	}
}
