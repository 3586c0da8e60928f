/*
 * A battle log entry for one critical hit. Its text is the translated message, and it concerns
 * the attacker and the defender.
 */
using System.Collections.Generic;
using Verse;

namespace Zalvilor.CritHit
{
	public class LogEntry_ZalvilorCritHit : LogEntry
	{
		string text;
		Pawn attacker;
		Pawn defender;

		/// <summary>
		/// Used when a saved game is loaded.
		/// </summary>
		public LogEntry_ZalvilorCritHit()
		{
		}

		public LogEntry_ZalvilorCritHit(string text, Pawn attacker, Pawn defender)
		{
			this.text = text;
			this.attacker = attacker;
			this.defender = defender;
		}

		protected override string ToGameStringFromPOV_Worker(Thing pov, bool forceLog) => text;

		public override IEnumerable<Thing> GetConcerns()
		{
			if (attacker != null) yield return attacker;
			if (defender != null) yield return defender;
		}

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look(ref text, "text");
		}
	}
}
