/*
 * Helpers for the debug test actions: finding and spawning pawns, scopes that change the damage
 * factor or other settings and restore them on dispose, and a real melee attack or projectile
 * launch under a forced crit, each logged as a [TEST] line.
 */
using System;
using System.Linq;
using RimWorld;
using Zalvilor.CritHit.Core;
using Verse;

namespace Zalvilor.CritHit
{
	/// <summary>
	/// Sets up and runs the debug crit tests. It finds or spawns pawns, changes settings inside
	/// scopes whose Dispose puts them back, and attacks with DebugFlags.ForceNextCrit set for
	/// CritResolver.Roll to read and clear. The melee test checks and logs its own result at once.
	/// The ranged test only launches the projectile and logs its setup.
	/// </summary>
	public static class DebugTestActionsHelper
	{
		public static Pawn FindPlayerPawn(Map map)
		{
			return map?.mapPawns.AllPawnsSpawned.FirstOrDefault(p => !p.Dead && p.Spawned && p.Faction != null && p.Faction.IsPlayer);
		}

		public static Pawn TrySpawnPawn(string label, string[] kindNames, Faction faction, Map map, IntVec3 cell)
		{
			foreach (var name in kindNames)
			{
				// Kind names are tried in order, and GetNamed with false gives null without an
				// error. A missing kind is skipped, and the first one found is spawned at cell.
				var kind = DefDatabase<PawnKindDef>.GetNamed(name, false);
				if (kind == null) continue;
				var pawn = PawnGenerator.GeneratePawn(kind, faction);
				GenSpawn.Spawn(pawn, cell, map);
				return pawn;
			}
			MyLog.Warning($"Test: could not spawn {label} (none of {string.Join(", ", kindNames)} exists)");
			return null;
		}

		public static Pawn AcquireOrSpawnPlayerDefender(Map map, string label)
		{
			// Reuses a player pawn if one exists, or else spawns a colonist within 5 cells of the
			// center; the result can still be null.
			return FindPlayerPawn(map)
				?? TrySpawnPawn(label + " defender", new[] { "Colonist" }, Faction.OfPlayer, map, CellFinder.RandomClosewalkCellNear(map.Center, map, 5));
		}

		public static IDisposable WithBoostedDamageFactor(float factor)
		{
			var s = CritHitMod.Settings;
			float old = s.baseDamageFactor;
			s.baseDamageFactor = factor;
			// ApplyStatBaseValues runs after the change and again after the restore. Use the
			// result in a using block.
			Config.ApplyStatBaseValues();
			return new Restore(() => { s.baseDamageFactor = old; Config.ApplyStatBaseValues(); });
		}

		public static IDisposable WithSettingOverride(Action<CritHitSettings> change)
		{
			var s = CritHitMod.Settings;
			// Public instance fields are copied before change runs and written back on Dispose. A
			// reference-type field gets its old reference back, but changes made inside the object
			// it holds are not undone.
			var fields = typeof(CritHitSettings).GetFields().Where(f => !f.IsStatic).ToArray();
			var saved = fields.Select(f => f.GetValue(s)).ToArray();
			change(s);
			return new Restore(() => { for (int i = 0; i < fields.Length; i++) fields[i].SetValue(s, saved[i]); });
		}

		public static void RunMeleeCritAttack(string label, Pawn attacker, Pawn defender)
		{
			float hpBefore = defender.health.summaryHealth.SummaryHealthPercent;
			DebugFlags.ForceNextCrit = true;
			bool started = attacker.meleeVerbs.TryMeleeAttack(defender, null, true);
			// Roll clears the flag when the hit reached it.
			bool crit = !DebugFlags.ForceNextCrit;
			// Cleared again in case the attack never reached Roll, so the forced crit does not
			// carry over to a later hit.
			DebugFlags.ForceNextCrit = false;
			float hpAfter = defender.Dead ? 0f : defender.health.summaryHealth.SummaryHealthPercent;
			// Passes only when the attack started, the flag was used up and health dropped; a dead
			// defender counts as 0.
			bool passed = started && crit && hpAfter < hpBefore;
			MyLog.Message($"[TEST]({label}) return => result: {(passed ? "OK" : "FAIL")}, attacker: {attacker.LabelShort} ({attacker.def.defName}), defender: {defender.LabelShort}, crit: {crit}, hpBefore: {hpBefore:P2}, hpAfter: {hpAfter:P2}");
		}

		public static void RunRangedCritLaunch(string label, Pawn attacker, Pawn defender)
		{
			var weapon = attacker.equipment?.Primary;
			var verb = weapon?.def.Verbs.FirstOrDefault(v => v.defaultProjectile != null);
			if (verb == null)
			{
				MyLog.Warning($"VERIFY {label} setup: FAIL (attacker {attacker.LabelShort} has no ranged verb)");
				return;
			}
			float hpBefore = defender.health.summaryHealth.SummaryHealthPercent;
			// The flag stays set after this method returns, since the projectile hits on a later
			// tick.
			DebugFlags.ForceNextCrit = true;
			var projectile = (Projectile)GenSpawn.Spawn(verb.defaultProjectile, attacker.Position, attacker.Map);
			projectile.Launch(attacker, attacker.DrawPos, new LocalTargetInfo(defender), new LocalTargetInfo(defender), ProjectileHitFlags.IntendedTarget, false, weapon);
			MyLog.Message($"[TEST]({label} setup) called => attacker: {attacker.LabelShort}, weapon: {weapon.def.defName}, projectile: {verb.defaultProjectile.defName}, hpBefore: {hpBefore:P2}");
		}

		private class Restore : IDisposable
		{
			readonly Action undo;

			public Restore(Action undo) => this.undo = undo;

			public void Dispose() => undo();
		}
	}
}
