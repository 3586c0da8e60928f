/*
 * Routes every melee and ranged hit of a pawn on a pawn through CritResolver.Roll. A hit is
 * melee while a melee verb casts, and ranged while a projectile ticks, which is when it lands.
 * The attacker is the hit's instigator, the launcher for a projectile. On a crit the damage is
 * multiplied by the roll's factor and the crit is shown.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace Zalvilor.CritHit
{
	[HarmonyPatch]
	public static class CritHitPatch
	{
		static Verb meleeVerb;
		static int projectileTicks;

		[HarmonyPatch(typeof(Verb_MeleeAttack), "TryCastShot"), HarmonyPrefix]
		static void MeleeStart(Verb __instance) => meleeVerb = __instance;

		[HarmonyPatch(typeof(Verb_MeleeAttack), "TryCastShot"), HarmonyFinalizer]
		static void MeleeEnd() => meleeVerb = null;

		[HarmonyPatch(typeof(Projectile), nameof(Projectile.Tick)), HarmonyPrefix]
		static void ProjectileStart() => projectileTicks++;

		[HarmonyPatch(typeof(Projectile), nameof(Projectile.Tick)), HarmonyFinalizer]
		static void ProjectileEnd() => projectileTicks--;

		[HarmonyPatch(typeof(Thing), nameof(Thing.TakeDamage)), HarmonyPrefix]
		static void TakeDamage(Thing __instance, ref DamageInfo dinfo)
		{
			bool isMelee = meleeVerb != null;
			if (!isMelee && projectileTicks == 0) return;
			var attacker = dinfo.Instigator as Pawn;
			var defender = __instance as Pawn;
			var res = CritResolver.Roll(attacker, defender, meleeVerb, isMelee);
			if (!res.IsCritical) return;
			dinfo.SetAmount(dinfo.Amount * res.DamageFactor);
			CritPresentation.Show(attacker, defender);
		}
	}
}
