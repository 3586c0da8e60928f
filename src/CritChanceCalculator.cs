/*
 * Combines the attacker's crit chance with the defender's dodge: the chance less the dodge, no
 * higher than the cap. A result of 0 or less means no chance.
 */
using System;

namespace Zalvilor.CritHit.Core
{
	public static class CritChanceCalculator
	{
		public static float CalcFinal(float chance, float dodge, float cap) => Math.Min(chance - dodge, cap);
	}
}
