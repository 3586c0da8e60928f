/*
 * Stand-in of the game's world: a square map holding spawned things, spawning and making
 * things and pawns, cell finding, factions and hostility, random numbers and the tick loop.
 * Not the game: only what the mod's code and the example host call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
	public class MapPawns
	{
		readonly Map map;

		public MapPawns(Map map) => this.map = map;

		public IReadOnlyList<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();
	}

	public class Map
	{
		public readonly IntVec3 Size;
		public readonly List<Thing> things = new List<Thing>();
		public readonly MapPawns mapPawns;

		public Map(int size)
		{
			Size = new IntVec3(size, 1, size);
			mapPawns = new MapPawns(this);
		}

		public IntVec3 Center => new IntVec3(Size.x / 2, 0, Size.z / 2);
	}

	public static class GenGrid
	{
		public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;

		/// <summary>The stand-in map has no walls: a cell is standable when no pawn stands on it.</summary>
		public static bool Standable(this IntVec3 c, Map map) => c.InBounds(map) && !map.things.OfType<Pawn>().Any(p => p.Position == c);
	}

	public static class CellFinder
	{
		public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius, Predicate<IntVec3> extraValidator = null)
		{
			var cells = new List<IntVec3>();
			for (int dx = -radius; dx <= radius; dx++)
				for (int dz = -radius; dz <= radius; dz++)
				{
					var c = root + new IntVec3(dx, 0, dz);
					if (c != root && (c - root).LengthHorizontal <= radius && c.Standable(map) && (extraValidator == null || extraValidator(c)))
						cells.Add(c);
				}
			return cells.Count > 0 ? cells[Rand.Range(0, cells.Count)] : root;
		}
	}

	public static class GenSpawn
	{
		public static Thing Spawn(ThingDef def, IntVec3 loc, Map map) => Spawn(ThingMaker.MakeThing(def), loc, map);

		public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
		{
			newThing.Position = loc;
			newThing.SpawnSetup(map);
			return newThing;
		}
	}

	public static class ThingMaker
	{
		public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
		{
			Thing thing = def.projectile != null ? new Projectile() : def.race != null ? new Pawn() : new ThingWithComps();
			thing.def = def;
			return thing;
		}
	}

	public static class PawnGenerator
	{
		/// <summary>A pawn of the kind's race, with health by its scale and the first weapon its tags allow.</summary>
		public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction = null)
		{
			var pawn = (Pawn)ThingMaker.MakeThing(kindDef.race);
			pawn.kindDef = kindDef;
			pawn.name = kindDef.defName + pawn.thingIDNumber;
			pawn.SetFaction(faction);
			pawn.health = new Pawn_HealthTracker(100f * kindDef.race.race.baseHealthScale);
			pawn.equipment = new Pawn_EquipmentTracker();
			pawn.meleeVerbs = new Pawn_MeleeVerbs(pawn);
			if (kindDef.weaponTags != null)
			{
				var weapon = DefDatabase<ThingDef>.AllDefs.FirstOrDefault(d => d.weaponTags != null && d.weaponTags.Intersect(kindDef.weaponTags).Any());
				if (weapon != null) pawn.equipment.AddEquipment((ThingWithComps)ThingMaker.MakeThing(weapon));
			}
			return pawn;
		}
	}

	public static class Rand
	{
		static Random random = new Random();

		public static int Seed { set => random = new Random(value); }

		public static float Value => (float)random.NextDouble();

		public static bool Chance(float chance) => chance > 0f && (chance >= 1f || Value < chance);

		public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
	}

	public class TickManager
	{
		public int TicksGame { get; private set; }

		public void DoSingleTick()
		{
			TicksGame++;
			foreach (var thing in Find.CurrentMap?.things.ToList() ?? new List<Thing>())
				if (thing.Spawned) thing.Tick();
		}
	}
}

namespace RimWorld
{
	using Verse;

	public class Faction
	{
		public FactionDef def;

		public Faction(FactionDef def) => this.def = def;

		public bool IsPlayer => def.isPlayer;

		public static Faction OfPlayer => Find.FactionManager.AllFactions.FirstOrDefault(f => f.IsPlayer);

		public static Faction OfMechanoids => Find.FactionManager.AllFactions.FirstOrDefault(f => f.def.defName == "Mechanoid");

		/// <summary>
		/// Hostility here rests only on permanentEnemy and the player flag, so two non-player
		/// factions without permanentEnemy are never hostile; RimWorld's Faction.HostileTo reads
		/// the relation kind between the two factions instead.
		/// </summary>
		public bool HostileTo(Faction other) => other != null && other != this && (def.permanentEnemy || other.def.permanentEnemy || IsPlayer != other.IsPlayer);

		public override string ToString() => def.defName;
	}

	public class FactionManager
	{
		readonly List<Faction> factions = new List<Faction>();

		public IEnumerable<Faction> AllFactions => factions;

		public void Add(Faction faction) => factions.Add(faction);

		public Faction RandomEnemyFaction(bool allowHidden = false, bool allowDefeated = false, bool allowNonHumanlike = true)
		{
			var enemies = factions.Where(f => f.HostileTo(Faction.OfPlayer) && (allowNonHumanlike || f.def.humanlikeFaction)).ToList();
			return enemies.Count > 0 ? enemies[Rand.Range(0, enemies.Count)] : null;
		}
	}

	public static class GenHostility
	{
		public static bool HostileTo(this Thing a, Thing b) => a.Faction != null && a.Faction.HostileTo(b.Faction);
	}

	public static class GenStuff
	{
		/// <summary>
		/// This stub gives null for every def; RimWorld's GenStuff.RandomStuffFor picks a random
		/// allowed stuff when the def is made from stuff.
		/// </summary>
		public static ThingDef RandomStuffFor(ThingDef td) => null;
	}
}
