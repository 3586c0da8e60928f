/*
 * Holds the player's critical hit numbers and toggles. Each default is written in three places:
 * the field initializers, ResetToDefaults and the Scribe defaults in ExposeData. Those three must
 * agree. ExposeData both saves and loads each field under a fixed key, so renaming a key sends a
 * saved value back to its default.
 */
using UnityEngine;
using Verse;

namespace Zalvilor.CritHit
{
	public class CritHitSettings : ModSettings
	{
		// Base stats
		public float baseChance = 0.03f;      // 0.0-1.0
		public float baseDodge = 0.0f;        // 0.0-1.0
		/// <summary>
		/// Only sets the starting value of the damage factor stat. Roll reads the attacker's stat,
		/// not this field.
		/// </summary>
		public float baseDamageFactor = 3.0f; // 1.0-10.0
		/// <summary>
		/// Passed to CritChanceCalculator.CalcFinal, together with the attacker's chance and the
		/// defender's dodge, on every resolved roll.
		/// </summary>
		public float chanceCap = 1.0f;        // Cap on final chance

		// Scope
		public bool applyToMelee = true;
		public bool applyToRanged = true;

		// Attacker kind
		public bool allowAttackerAnimal = true;
		public bool allowAttackerMech = true;
		public bool allowAttackerInsectoid = true;
		public bool allowAttackerEntity = true;

		// Presentation
		public bool showCritMote = true;
		public bool showCritSound = true;
		public bool showBattleLog = true;

		// Dev
		public bool developerMode = false;

		/// <summary>
		/// Does not touch the stat defs. The reset confirmation in the UI therefore calls
		/// Config.ApplyStatBaseValues right after this.
		/// </summary>
		public void ResetToDefaults()
		{
			baseChance = 0.03f;
			baseDodge = 0.0f;
			baseDamageFactor = 3.0f;
			chanceCap = 1.0f;
			applyToMelee = true;
			applyToRanged = true;
			allowAttackerAnimal = true;
			allowAttackerMech = true;
			allowAttackerInsectoid = true;
			allowAttackerEntity = true;
			showCritMote = true;
			showCritSound = true;
			showBattleLog = true;
			developerMode = false;
		}

		/// <summary>
		/// Used for both saving and loading. When a key is missing from the saved file, the field
		/// takes the third argument.
		/// </summary>
		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look(ref baseChance, "baseChance", 0.03f);
			Scribe_Values.Look(ref baseDodge, "baseDodge", 0.0f);
			Scribe_Values.Look(ref baseDamageFactor, "baseDamageFactor", 3.0f);
			Scribe_Values.Look(ref chanceCap, "chanceCap", 1.0f);
			Scribe_Values.Look(ref applyToMelee, "applyToMelee", true);
			Scribe_Values.Look(ref applyToRanged, "applyToRanged", true);
			Scribe_Values.Look(ref allowAttackerAnimal, "allowAttackerAnimal", true);
			Scribe_Values.Look(ref allowAttackerMech, "allowAttackerMech", true);
			Scribe_Values.Look(ref allowAttackerInsectoid, "allowAttackerInsectoid", true);
			Scribe_Values.Look(ref allowAttackerEntity, "allowAttackerEntity", true);
			Scribe_Values.Look(ref showCritMote, "showCritMote", true);
			Scribe_Values.Look(ref showCritSound, "showCritSound", true);
			Scribe_Values.Look(ref showBattleLog, "showBattleLog", true);
			Scribe_Values.Look(ref developerMode, "developerMode", false);
		}
	}
} 
