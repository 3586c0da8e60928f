/*
 * Stand-in of the game's things: pawns with health, factions, equipment and death, melee verbs
 * that strike at once, and projectiles that fly over ticks. Every hit goes through
 * Thing.TakeDamage, the member the mod patches. Not the game: only what the mod's code calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse
{
	/// <summary>
	/// Imitates things, pawns, verbs and projectiles so that every hit runs through
	/// Thing.TakeDamage. A melee attack calls TakeDamage at once, inside
	/// Verb_MeleeAttack.TryCastShot. A launched projectile calls it from Tick once ticksToImpact
	/// counts down to zero. Pawns lose the raw amount from a single hit-point pool and despawn when
	/// it reaches zero.
	/// </summary>
	public enum DestroyMode { Vanish, KillFinalize }

	[Flags]
	public enum ProjectileHitFlags { None = 0, IntendedTarget = 1, NonTargetPawns = 2, NonTargetWorld = 4, All = 7 }

	public struct IntVec3 : IEquatable<IntVec3>
	{
		public int x, y, z;

		public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

		public float LengthHorizontal => (float)Math.Sqrt(x * x + z * z);

		public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);
		public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);

		public bool Equals(IntVec3 o) => x == o.x && y == o.y && z == o.z;
		public override bool Equals(object obj) => obj is IntVec3 o && Equals(o);
		public override int GetHashCode() => (x * 397 + y) * 397 + z;
		public override string ToString() => $"({x}, {y}, {z})";
	}

	public struct LocalTargetInfo
	{
		public Thing Thing { get; }
		readonly IntVec3 cell;

		public LocalTargetInfo(Thing thing) { Thing = thing; cell = thing.Position; }
		public LocalTargetInfo(IntVec3 cell) { Thing = null; this.cell = cell; }

		public IntVec3 Cell => Thing != null ? Thing.Position : cell;
	}

	public struct TargetInfo
	{
		public IntVec3 Cell { get; }
		public Map Map { get; }

		public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false) { Cell = cell; Map = map; }
	}

	public class LookTargets
	{
		public readonly Thing thing;

		public LookTargets(Thing thing) => this.thing = thing;
	}

	public struct DamageInfo
	{
		public DamageDef Def { get; }
		public float Amount { get; private set; }
		public Thing Instigator { get; }

		public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null)
		{
			Def = def;
			Amount = amount;
			Instigator = instigator;
		}

		public void SetAmount(float newAmount) => Amount = Math.Max(newAmount, 0f);
	}

	public class DamageWorker
	{
		public class DamageResult
		{
			public float totalDamageDealt;
		}
	}

	public class Thing
	{
		static int nextId;

		public ThingDef def;
		public readonly int thingIDNumber = ++nextId;
		public IntVec3 Position { get; set; }
		public Map Map { get; private set; }
		public bool Spawned => Map != null;
		public bool Destroyed { get; private set; }
		public Faction Faction { get; private set; }

		public virtual string LabelShort => def.label ?? def.defName;
		public virtual Vector3 DrawPos => new Vector3(Position.x + 0.5f, 0f, Position.z + 0.5f);

		public void SetFaction(Faction newFaction, Pawn recruiter = null) => Faction = newFaction;

		public virtual void SpawnSetup(Map map)
		{
			Map = map;
			map.things.Add(this);
		}

		public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
		{
			Map?.things.Remove(this);
			Map = null;
		}

		public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			if (Spawned) DeSpawn(mode);
			Destroyed = true;
		}

		public virtual void Tick() { }

		/// <summary>Every hit lands here; not inlined, so a Harmony patch always runs.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DamageWorker.DamageResult TakeDamage(DamageInfo dinfo)
		{
			// The amount is applied as given, with no armor or damage worker, unlike the game.
			Log.Message($"{LabelShort} takes {dinfo.Amount:F1} {dinfo.Def?.defName} damage from {dinfo.Instigator?.LabelShort ?? "nothing"}");
			ApplyDamage(dinfo);
			return new DamageWorker.DamageResult { totalDamageDealt = dinfo.Amount };
		}

		protected virtual void ApplyDamage(DamageInfo dinfo) { }
	}

	public class ThingWithComps : Thing { }

	public class SummaryHealthHandler
	{
		readonly Pawn_HealthTracker health;

		public SummaryHealthHandler(Pawn_HealthTracker health) => this.health = health;

		public float SummaryHealthPercent => Math.Max(health.hp, 0f) / health.maxHp;
	}

	public class Pawn_HealthTracker
	{
		public float maxHp;
		public float hp;
		public readonly SummaryHealthHandler summaryHealth;

		public Pawn_HealthTracker(float maxHp)
		{
			this.maxHp = hp = maxHp;
			summaryHealth = new SummaryHealthHandler(this);
		}

		public bool Dead => hp <= 0f;
	}

	public class Pawn_EquipmentTracker
	{
		readonly List<ThingWithComps> equipment = new List<ThingWithComps>();

		public ThingWithComps Primary => equipment.FirstOrDefault();

		public void AddEquipment(ThingWithComps newEq) => equipment.Add(newEq);

		public void DestroyAllEquipment(DestroyMode mode = DestroyMode.Vanish)
		{
			foreach (var eq in equipment) eq.Destroy(mode);
			equipment.Clear();
		}
	}

	public class Pawn_MeleeVerbs
	{
		readonly Pawn pawn;

		public Pawn_MeleeVerbs(Pawn pawn) => this.pawn = pawn;

		/// <summary>Strikes at once with a random tool of the pawn's race; the stand-in has no pathing.</summary>
		public bool TryMeleeAttack(Thing target, Verb verbToUse = null, bool surpriseAttack = false)
		{
			if (pawn.Dead || target == null) return false;
			var verb = verbToUse;
			if (verb == null)
			{
				var tools = pawn.def.tools;
				if (tools == null || tools.Count == 0) return false;
				verb = new Verb_MeleeAttack { caster = pawn, tool = tools[Rand.Range(0, tools.Count)] };
			}
			return verb.TryStartCastOn(new LocalTargetInfo(target), surpriseAttack);
		}
	}

	public class Pawn : ThingWithComps
	{
		public PawnKindDef kindDef;
		public string name;
		public Pawn_HealthTracker health;
		public Pawn_EquipmentTracker equipment;
		public Pawn_MeleeVerbs meleeVerbs;

		public override string LabelShort => name ?? base.LabelShort;
		public RaceProperties RaceProps => def?.race;
		public bool Dead => health.Dead;

		protected override void ApplyDamage(DamageInfo dinfo)
		{
			if (Dead) return;
			health.hp -= dinfo.Amount;
			if (Dead)
			{
				Log.Message($"{LabelShort} died");
				if (Spawned) DeSpawn(DestroyMode.KillFinalize);
			}
		}
	}

	public abstract class Verb
	{
		public Thing caster;
		public Tool tool;
		public LocalTargetInfo currentTarget;

		public Pawn CasterPawn => caster as Pawn;

		/// <summary>
		/// Casts at once and always returns true, unlike the game, where a verb starts a warmup and
		/// can refuse the cast.
		/// </summary>
		public bool TryStartCastOn(LocalTargetInfo castTarg, bool surpriseAttack = false)
		{
			currentTarget = castTarg;
			TryCastShot();
			return true;
		}

		protected abstract bool TryCastShot();
	}

	public class Projectile : ThingWithComps
	{
		public Thing launcher;
		public LocalTargetInfo usedTarget;
		public int ticksToImpact;

		public void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget, ProjectileHitFlags hitFlags, bool preventFriendlyFire = false, Thing equipment = null)
		{
			this.launcher = launcher;
			this.usedTarget = usedTarget;
			float dist = (usedTarget.Cell - launcher.Position).LengthHorizontal;
			ticksToImpact = Math.Max(1, (int)Math.Ceiling(dist / (def.projectile.speed / 100f)));
			Log.Message($"{LabelShort} launched by {launcher.LabelShort} at {usedTarget.Thing?.LabelShort ?? usedTarget.Cell.ToString()}, {ticksToImpact} ticks to impact");
		}

		public override void Tick()
		{
			if (--ticksToImpact > 0) return;
			var hit = usedTarget.Thing;
			Impact(hit != null && hit.Spawned ? hit : null);
		}

		protected virtual void Impact(Thing hitThing)
		{
			hitThing?.TakeDamage(new DamageInfo(def.projectile.damageDef, def.projectile.damageAmountBase, instigator: launcher));
			Destroy();
		}
	}
}

namespace RimWorld
{
	using Verse;

	public class Verb_MeleeAttack : Verb
	{
		protected override bool TryCastShot()
		{
			var target = currentTarget.Thing;
			if (target == null || CasterPawn == null || CasterPawn.Dead) return false;
			target.TakeDamage(new DamageInfo(tool.damage, tool.power, instigator: caster));
			return true;
		}
	}
}
