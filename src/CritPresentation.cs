/*
 * Shows a critical hit to the player in three ways, each behind its own setting: a floating text
 * above the defender, a one-shot sound, and a message plus battle log entry. The map comes from
 * the defender, or from the attacker if the defender has none. Nothing plays without a map.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace Zalvilor.CritHit
{
	public static class CritPresentation
	{
		public static void Show(Pawn attacker, Pawn defender)
		{
			if (attacker == null || defender == null) return;
			var s = CritHitMod.Settings;
			var map = defender.Map ?? attacker.Map;
			if (map == null) return;

			if (s.showCritMote && defender.Spawned)
			{
				MoteMaker.ThrowText(defender.DrawPos + new Vector3(0f, 0f, 0.5f), map, "Zalvilor_CritHit_Mote_Critical".Translate(), Color.yellow, 3.5f);
			}

			if (s.showCritSound)
			{
				// Try specific def first, fallback to existing
				var def = DefDatabase<SoundDef>.GetNamed("Zalvilor_CritHit_Sound_Critical", false)
				           ?? DefDatabase<SoundDef>.GetNamed("MeleeHit_Big", false);
				// Both lookups pass false, so a missing def returns null instead of an error. If
				// neither def exists, no sound plays.
				if (def != null)
				{
					def.PlayOneShot(new TargetInfo(defender.Position, map, false));
				}
			}

			if (s.showBattleLog)
			{
				var msg = "Zalvilor_CritHit_Message_Critical".Translate(attacker.LabelShort, defender.LabelShort).ToString();
				Messages.Message(msg, new LookTargets(defender), MessageTypeDefOf.NeutralEvent, historical: false);
				Find.BattleLog?.Add(new LogEntry_ZalvilorCritHit(msg, attacker, defender));
				MyLog.Message("[TEST](crit) called => attacker: " + attacker.LabelShort + ", defender: " + defender.LabelShort);
			}
		}
	}
} 
