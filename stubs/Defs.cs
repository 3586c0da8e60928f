/*
 * Stand-in of the game's defs: the def classes with the fields the mod and the stand-in read,
 * the def database, and a small XML loader for Defs files that fills public fields by name,
 * skips unknown ones and resolves references to other defs once every file is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using RimWorld;

namespace Verse
{
	public class Def
	{
		public string defName;
		public string label;
		public string description;

		public override string ToString() => defName;
	}

	public static class DefDatabase<T> where T : Def
	{
		static readonly Dictionary<string, T> defs = new Dictionary<string, T>();

		public static IEnumerable<T> AllDefs => defs.Values;

		public static void Add(T def) => defs[def.defName] = def;

		public static T GetNamed(string defName, bool errorOnFail = true)
		{
			if (defName != null && defs.TryGetValue(defName, out var def)) return def;
			if (errorOnFail) Log.Error($"Failed to find {typeof(T).Name} named {defName}");
			return null;
		}
	}

	public static class DirectXmlLoader
	{
		static readonly List<Action> pending = new List<Action>();

		/// <summary>Adds each def of the file to the database of its type.</summary>
		public static void LoadDefs(string file)
		{
			foreach (var el in XDocument.Load(file).Root.Elements())
			{
				var type = typeof(Def).Assembly.GetType("Verse." + el.Name.LocalName) ?? typeof(Def).Assembly.GetType("RimWorld." + el.Name.LocalName);
				if (type == null) { Log.Warning($"Unknown def type {el.Name.LocalName} in {file}"); continue; }
				var def = Activator.CreateInstance(type);
				Fill(def, el);
				typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new[] { def });
			}
		}

		/// <summary>Sets the def references read so far, once all defs are in the database.</summary>
		public static void ResolveReferences()
		{
			foreach (var resolve in pending) resolve();
			pending.Clear();
		}

		static void Fill(object obj, XElement el)
		{
			foreach (var child in el.Elements())
			{
				var field = obj.GetType().GetField(child.Name.LocalName);
				if (field != null) Read(field.FieldType, child, v => field.SetValue(obj, v));
			}
		}

		static void Read(Type type, XElement el, Action<object> set)
		{
			string text = el.Value.Trim();
			if (typeof(Def).IsAssignableFrom(type))
				pending.Add(() => set(typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamed").Invoke(null, new object[] { text, true })));
			else if (type == typeof(string)) set(text);
			else if (type.IsEnum) set(Enum.Parse(type, text));
			else if (type.IsPrimitive) set(Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
			else if (typeof(IList).IsAssignableFrom(type))
			{
				var list = (IList)Activator.CreateInstance(type);
				var itemType = type.GetGenericArguments()[0];
				foreach (var li in el.Elements("li"))
				{
					int i = list.Add(null);
					Read(itemType, li, v => list[i] = v);
				}
				set(list);
			}
			else
			{
				var obj = Activator.CreateInstance(type);
				Fill(obj, el);
				set(obj);
			}
		}
	}

	public class ThingDef : Def
	{
		public RaceProperties race;
		public ProjectileProperties projectile;
		public List<VerbProperties> verbs;
		public List<Tool> tools;
		public List<string> weaponTags;

		/// <summary>The stand-in has no stuff materials, so no def is made from one.</summary>
		public bool MadeFromStuff => false;

		public List<VerbProperties> Verbs => verbs ?? new List<VerbProperties>();
	}

	public class PawnKindDef : Def
	{
		public ThingDef race;
		public List<string> weaponTags;
	}

	public class RaceProperties
	{
		public bool animal;
		public bool mechanoid;
		public bool anomalyEntity;
		public FleshTypeDef fleshType;
		public float baseHealthScale = 1f;

		public bool Animal => animal;
		public bool IsMechanoid => mechanoid;
		public bool IsAnomalyEntity => anomalyEntity;
		public FleshTypeDef FleshType => fleshType;
	}

	public class VerbProperties
	{
		public ThingDef defaultProjectile;
	}

	public class ProjectileProperties
	{
		public float speed = 40f;
		public DamageDef damageDef;
		public float damageAmountBase = 10f;
	}

	/// <summary>A melee tool. The stand-in names its damage directly.</summary>
	public class Tool
	{
		public string label;
		public float power;
		public DamageDef damage;
	}

	public class DamageDef : Def { }

	public class SoundDef : Def { }

	public class MessageTypeDef : Def { }
}

namespace RimWorld
{
	using Verse;

	public class StatDef : Def
	{
		public float defaultBaseValue;
	}

	public class FleshTypeDef : Def { }

	public class AbilityDef : Def
	{
		public VerbProperties verbProperties;
	}

	public class FactionDef : Def
	{
		public bool isPlayer;
		public bool permanentEnemy;
		public bool humanlikeFaction = true;
	}

	public static class MessageTypeDefOf
	{
		public static MessageTypeDef NeutralEvent => DefDatabase<MessageTypeDef>.GetNamed("NeutralEvent");
	}

	public static class StatExtension
	{
		/// <summary>The stand-in has no stat parts, so a stat is its def's base value.</summary>
		public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true, int cacheStaleAfterTicks = -1) => stat.defaultBaseValue;
	}
}
