/*
 * Decides whether one attack is a critical hit. It first drops self-attacks, disabled attack types
 * and disallowed attacker kinds. Then it combines the attacker's chance stat, the defender's dodge
 * stat and the chance cap, and rolls against the result. A debug flag can force the next roll that
 * passes those checks to succeed.
 */
using RimWorld;
using Zalvilor.CritHit.Core;
using Verse;

namespace Zalvilor.CritHit
{
	public static class CritResolver
	{
		public readonly struct Result
		{
			public bool IsCritical { get; }
			public float FinalChance { get; }
			public float DamageFactor { get; }
			public Result(bool isCrit, float finalChance, float damageFactor)
			{
				IsCritical = isCrit;
				FinalChance = finalChance;
				DamageFactor = damageFactor;
			}
			/// <summary>
			/// Returned by every early exit: not critical, a chance of 0 and a damage factor of 1.
			/// </summary>
			public static readonly Result None = new Result(false, 0f, 1f);
		}

		public static Result Roll(Pawn attacker, Pawn defender, Verb verb, bool isMelee)
		{
			if (attacker == null || defender == null) return Result.None;
			if (attacker == defender) return Result.None;

			var settings = CritHitMod.Settings;
			if (isMelee && !settings.applyToMelee) return Result.None;
			if (!isMelee && !settings.applyToRanged) return Result.None;
			if (!Config.IsAttackerKindAllowed(attacker)) return Result.None;

			// Stat defs available in assembly via StatDefOf_Zalvilor
			var cStat = StatDefOf_Zalvilor.CriticalHitChance;
			var dStat = StatDefOf_Zalvilor.CriticalHitDodge;
			var fStat = StatDefOf_Zalvilor.CriticalHitDamageFactor;
			if (cStat == null || dStat == null || fStat == null) return Result.None;

			float attackerChance = attacker.GetStatValue(cStat, true, -1);
			float defenderDodge = defender.GetStatValue(dStat, true, -1);
			float factor = attacker.GetStatValue(fStat, true, -1);
			float final = CritChanceCalculator.CalcFinal(attackerChance, defenderDodge, settings.chanceCap);

			// This point is reached only after the early exits, so a filtered-out attack leaves
			// the flag set for a later one. Debug previews that call Roll also use up the flag.
			bool forced = DebugFlags.ForceNextCrit;
			if (forced) DebugFlags.ForceNextCrit = false;
			// A final chance of 0 or less never crits unless forced.
			bool isCrit = forced || (final > 0f && Rand.Chance(final));
			// A forced crit reports a chance of 1. A roll that misses keeps the computed chance
			// but gets a factor of 1.
			return new Result(isCrit, isCrit && forced ? 1f : final, isCrit ? factor : 1f);
		}
	} 
}
