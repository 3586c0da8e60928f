/*
 * Marks the methods that may be reloaded while the game runs. It is a marker only.
 */
using System;

namespace Zalvilor.CritHit
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ReloadableAttribute : Attribute
	{
	}
}
