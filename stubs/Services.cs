/*
 * Stand-in of the game's services: the log, messages, motes, sounds and the battle log, all
 * written out as text, the translation of keyed strings, the expansion flags and the attributes
 * the mod marks its classes with. Not the game: only what the mod's code and the host call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
	/// <summary>
	/// Imitates the game's services as console output. The log, messages, motes, sounds and battle
	/// log are printed, Find holds settable globals, and keyed text comes from files read by
	/// LoadKeyed.
	/// </summary>
	public static class Find
	{
		public static Map CurrentMap { get; set; }
		public static WindowStack WindowStack { get; set; } = new WindowStack();
		public static BattleLog BattleLog { get; set; }
		public static FactionManager FactionManager { get; set; }
		public static TickManager TickManager { get; set; }
	}

	public static class Log
	{
		public static void Message(string text) => Console.WriteLine(text);

		public static void Warning(string text) => Console.WriteLine("WARNING: " + text);

		public static void Error(string text) => Console.WriteLine("ERROR: " + text);
	}

	public static class Messages
	{
		public static void Message(string text, LookTargets lookTargets, MessageTypeDef def, bool historical = true) =>
			Console.WriteLine($"[message {def?.defName}] {text}");
	}

	public abstract class LogEntry
	{
		public string ToGameStringFromPOV(Thing pov, bool forceLog = false) => ToGameStringFromPOV_Worker(pov, forceLog);

		protected abstract string ToGameStringFromPOV_Worker(Thing pov, bool forceLog);

		public virtual IEnumerable<Thing> GetConcerns() => Enumerable.Empty<Thing>();

		public virtual void ExposeData() { }
	}

	public class BattleLog
	{
		public readonly List<LogEntry> entries = new List<LogEntry>();

		public void Add(LogEntry entry)
		{
			entries.Add(entry);
			Console.WriteLine($"[battle log] {entry.ToGameStringFromPOV(null)}");
		}
	}

	public static class ModsConfig
	{
		/// <summary>
		/// This is settable in the stub so the host can choose it; in the game AnomalyActive is
		/// read-only and follows the active expansions.
		/// </summary>
		public static bool AnomalyActive { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class StaticConstructorOnStartupAttribute : Attribute { }

	public struct NamedArgument
	{
		public object arg;

		public static implicit operator NamedArgument(string value) => new NamedArgument { arg = value };
	}

	public struct TaggedString
	{
		readonly string text;

		public TaggedString(string text) => this.text = text;

		public static implicit operator string(TaggedString s) => s.text;
		public static implicit operator TaggedString(string s) => new TaggedString(s);

		public override string ToString() => text;
	}

	public static class Translator
	{
		static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

		/// <summary>Reads a Languages/*/Keyed file: each element's name is a key, its text the value.</summary>
		public static void LoadKeyed(string file)
		{
			foreach (var el in XDocument.Load(file).Root.Elements()) keyed[el.Name.LocalName] = el.Value;
		}

		public static TaggedString Translate(this string key) => keyed.TryGetValue(key, out var text) ? text : key;

		/// <summary>
		/// Fills only numbered placeholders, by position, unlike the game, which also fills
		/// placeholders named in the text.
		/// </summary>
		public static TaggedString Translate(this string key, params NamedArgument[] args) =>
			string.Format(Translate(key), args.Select(a => a.arg).ToArray());
	}
}

namespace Verse.AI
{
	/// <summary>Holds the namespace the mod's files import; the mod calls nothing in it.</summary>
	internal static class NamespaceMarker { }
}

namespace Verse.Sound
{
	public struct SoundInfo
	{
		public TargetInfo target;

		public static implicit operator SoundInfo(TargetInfo source) => new SoundInfo { target = source };
	}

	public static class SoundStarter
	{
		public static void PlayOneShot(this SoundDef soundDef, SoundInfo info) =>
			Console.WriteLine($"[sound] {soundDef.defName} at {info.target.Cell}");
	}
}

namespace RimWorld
{
	using Verse;

	public static class MoteMaker
	{
		public static void ThrowText(Vector3 loc, Map map, string text, Color color, float timeBeforeStartFadeout = -1f) =>
			Console.WriteLine($"[mote] \"{text}\" at {loc}");
	}
}

namespace LudeonTK
{
	public enum DebugActionType { Action, ToolMap, ToolMapForPawns }

	[AttributeUsage(AttributeTargets.Method)]
	public class DebugActionAttribute : Attribute
	{
		public string category;
		public string name;
		public DebugActionType actionType;

		public DebugActionAttribute(string category = null, string name = null)
		{
			this.category = category;
			this.name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class DebugOutputAttribute : Attribute
	{
		public string category;
		public string name;

		public DebugOutputAttribute(string category = null, string name = null)
		{
			this.category = category;
			this.name = name;
		}
	}
}
