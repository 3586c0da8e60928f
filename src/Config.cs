/*
 * Gives the resolver access to the settings and writes the chosen base values into the three crit
 * stat defs by def name. IsAttackerKindAllowed checks each kind in turn. A pawn that matches
 * several kinds is refused if any of the matching toggles is off.
 */
using RimWorld;
using Verse;

namespace Zalvilor.CritHit
{
	/// <summary>
	/// Runtime configuration resolution for Zalvilor.CritHit.
	/// </summary>
	public static class Config
	{
		[Reloadable]
		public static float ChanceCap() => CritHitMod.Settings.chanceCap;

		[Reloadable]
		public static bool IsMeleeAllowed() => CritHitMod.Settings.applyToMelee;

		[Reloadable]
		public static bool IsRangedAllowed() => CritHitMod.Settings.applyToRanged;

		[Reloadable]
		public static bool IsAttackerKindAllowed(Pawn attacker)
		{
			if (attacker == null) return false;
			var s = CritHitMod.Settings;
			var race = attacker.RaceProps;
			if (race == null) return false;
			if (race.Animal && !s.allowAttackerAnimal) return false;
			if (race.IsMechanoid && !s.allowAttackerMech) return false;
			// Insectoids are recognised by the def name of their flesh type.
			if (race.FleshType != null && race.FleshType.defName == "Insectoid" && !s.allowAttackerInsectoid) return false;
			// The AnomalyActive check comes first, so the entity flag is read only when that
			// expansion is active.
			if (ModsConfig.AnomalyActive && race.IsAnomalyEntity && !s.allowAttackerEntity) return false;
			return true;
		}

		public static void ApplyStatBaseValues()
		{
			var s = CritHitMod.Settings;
			SetBase("Zalvilor_CriticalHitChance", s.baseChance);
			SetBase("Zalvilor_CriticalHitDodge", s.baseDodge);
			SetBase("Zalvilor_CriticalHitDamageFactor", s.baseDamageFactor);
		}

		private static void SetBase(string defName, float value)
		{
			var stat = DefDatabase<StatDef>.GetNamed(defName, false);
			if (stat == null)
			{
				MyLog.Warning($"StatDef '{defName}' not found, base value override skipped.");
				return;
			}
			// Overwrites the def's default base value in place, so later stat reads see the new
			// value.
			stat.defaultBaseValue = value;
		}
	}
} 
