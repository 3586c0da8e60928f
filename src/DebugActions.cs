/*
 * Developer-menu tools for checking the mod. They log the current settings, read one pawn's three
 * crit stats, preview a roll against the nearest hostile pawn and arm a one-time forced crit. The
 * preview goes through CritResolver.Roll. So it really rolls, and it uses up a pending forced
 * crit.
 */
using Zalvilor.CritHit.Core;
using LudeonTK;
using RimWorld;
using UnityEngine;
using Verse;

namespace Zalvilor.CritHit
{
	public static class DebugActions
	{
		[DebugAction("Zalvilor.CritHit", "Smoke test", actionType = DebugActionType.Action)]
		[Reloadable]
		public static void SmokeTest()
		{
			var s = CritHitMod.Settings;
			MyLog.Message($"[TEST](smoke-test) return => baseChance: {s.baseChance:P1}, baseDodge: {s.baseDodge:P1}, factor: {s.baseDamageFactor:F2}, cap: {s.chanceCap:P1}");
		}

		/// <summary>
		/// Reads the stats through the game's stat system, so the log shows the pawn's own values
		/// rather than the settings' base values.
		/// </summary>
		[DebugAction("Zalvilor.CritHit", "Inspect crit stats", actionType = DebugActionType.ToolMapForPawns)]
		[Reloadable]
		public static void InspectCritStats(Pawn p)
		{
			if (p == null) return;
			float chance = p.GetStatValue(StatDefOf_Zalvilor.CriticalHitChance);
			float dodge  = p.GetStatValue(StatDefOf_Zalvilor.CriticalHitDodge);
			float factor = p.GetStatValue(StatDefOf_Zalvilor.CriticalHitDamageFactor);
			MyLog.Message($"[TEST](inspect-crit-stats) return => pawn: {p.LabelShort} ({p.def.defName}), chance: {chance:P2}, dodge: {dodge:P2}, factor: {factor:F2}");
		}

		[DebugAction("Zalvilor.CritHit", "Calc final vs nearest hostile", actionType = DebugActionType.ToolMapForPawns)]
		[Reloadable]
		public static void CalcFinalVsNearestHostile(Pawn attacker)
		{
			if (attacker?.Map == null) return;
			Pawn nearest = FindNearestHostilePawn(attacker);
			if (nearest == null)
			{
				MyLog.Message($"[TEST](calc-final-vs-nearest) return => result: SKIP, reason: no hostile pawn on map, attacker: {attacker.LabelShort}");
				return;
			}
			// Passes a null verb and melee = true. If melee crits are off, this returns
			// Result.None, which shows a chance of 0 and a factor of 1. DamageFactor is the
			// attacker's stat only when this roll crits. Otherwise it is 1.
			var res = CritResolver.Roll(attacker, nearest, null, true);
			MyLog.Message($"[TEST](calc-final-vs-nearest) return => attacker: {attacker.LabelShort}, defender: {nearest.LabelShort}, final: {res.FinalChance:P2}, factorIfCrit: {res.DamageFactor:F2}");
		}

		[DebugAction("Zalvilor.CritHit", "Force next attack to critical", actionType = DebugActionType.Action)]
		[Reloadable]
		public static void ForceNextCrit()
		{
			// Cleared by the next CritResolver.Roll that gets past its filters, whichever attack
			// that turns out to be.
			DebugFlags.ForceNextCrit = true;
			MyLog.Message("[TEST](force-next-crit) called => target: next melee/ranged attack");
		}

		[DebugOutput("Zalvilor.CritHit")]
		[Reloadable]
		public static void DumpModState()
		{
			var s = CritHitMod.Settings;
			MyLog.Message($"[TEST](dump-mod-state) return => baseChance: {s.baseChance:P1}, baseDodge: {s.baseDodge:P1}, baseDamageFactor: {s.baseDamageFactor:F2}, chanceCap: {s.chanceCap:P1}, applyToMelee: {s.applyToMelee}, applyToRanged: {s.applyToRanged}, allowAttackerAnimal: {s.allowAttackerAnimal}, allowAttackerMech: {s.allowAttackerMech}, allowAttackerInsectoid: {s.allowAttackerInsectoid}, allowAttackerEntity: {s.allowAttackerEntity}");
		}

		/// <summary>
		/// Scans every spawned pawn and ranks them by squared grid distance. This gives the same
		/// order as true distance without a square root. For example, a pawn 3 cells east and 4
		/// cells north scores 25. Factionless pawns are skipped, and on a tie the first pawn found
		/// is kept.
		/// </summary>
		private static Pawn FindNearestHostilePawn(Pawn p)
		{
			Pawn best = null;
			float bestDistSq = float.MaxValue;
			foreach (var other in p.Map.mapPawns.AllPawnsSpawned)
			{
				if (other == p || other.Dead) continue;
				if (other.Faction == null) continue;
				if (!other.HostileTo(p)) continue;
				float dx = other.Position.x - p.Position.x;
				float dz = other.Position.z - p.Position.z;
				float distSq = dx * dx + dz * dz;
				if (distSq < bestDistSq)
				{
					bestDistSq = distSq;
					best = other;
				}
			}
			return best;
		}
	}
} 
