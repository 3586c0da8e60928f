/*
 * The example host. It does the game's part for the mod: loads the mod folder as the game does
 * (About.xml, the mod assembly and its Mod classes, the stand-in's vanilla defs and the mod's
 * Defs, the keyed translations, the [StaticConstructorOnStartup] classes), makes a small map
 * with two colonists, and then runs typed commands. Type "help" for the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using LudeonTK;
using RimWorld;
using UnityEngine;
using Verse;

public static class GameHost
{
	/// <summary>
	/// Start fills this with one instance of each concrete Mod subclass; "settings" picks from it.
	/// </summary>
	public static readonly List<Mod> Mods = new List<Mod>();
	/// <summary>
	/// Set by Start and read by DebugMenu, so DebugMenu cannot run before Start.
	/// </summary>
	static Assembly modAssembly;

	public static void Main(string[] args)
	{
		// The value after "--config" becomes the folder mod settings are read from and saved to.
		// It is set before Start creates the Mod instances, so any settings they read come from
		// that folder.
		if (args.Contains("--config")) GenFilePaths.ConfigFolderPath = args[Array.IndexOf(args, "--config") + 1];
		Start(FindModRoot(), args.Contains("--anomaly"));
		NewGame();
		Console.WriteLine("Type \"help\" for the commands.");
		string line;
		// Prompts, reads a line and runs it; the loop ends when ReadLine gives null at the end of
		// input or when Execute returns false.
		do Console.Write("> "); while ((line = Console.ReadLine()) != null && Execute(line));
	}

	public static string FindModRoot()
	{
		// Walks up from the executable's folder to the first folder that holds About/About.xml, so
		// the host runs from any build folder under the mod.
		var dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (dir != null && !File.Exists(Path.Combine(dir.FullName, "About", "About.xml"))) dir = dir.Parent;
		return dir?.FullName ?? throw new DirectoryNotFoundException("No mod folder with About/About.xml above " + AppContext.BaseDirectory);
	}

	/// <summary>Loads the mod in the game's order: assembly and Mod classes, then defs, translations and startup classes.</summary>
	public static void Start(string modRoot, bool anomaly)
	{
		// Set first, so the defs, Mod classes and startup constructors loaded after it all see the
		// chosen state.
		ModsConfig.AnomalyActive = anomaly;
		var about = XDocument.Load(Path.Combine(modRoot, "About", "About.xml")).Root;
		// The explicit string conversion gives null for a missing element, so a missing packageId
		// or name becomes null rather than an error.
		var content = new ModContentPack(modRoot, (string)about.Element("packageId"), (string)about.Element("name"));
		Log.Message($"Loading mod {content.Name} ({content.PackageId}) from {modRoot}, Anomaly {(anomaly ? "active" : "inactive")}");
		modAssembly = Assembly.Load("Zalvilor.CritHit");
		// Each concrete Mod subclass is built with the content pack, so it needs a public
		// constructor that takes a ModContentPack.
		foreach (var type in modAssembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
			Mods.Add((Mod)Activator.CreateInstance(type, content));
		DirectXmlLoader.LoadDefs(Path.Combine(modRoot, "stubs", "GameDefs.xml"));
		foreach (var file in Directory.GetFiles(Path.Combine(modRoot, "Defs"), "*.xml", SearchOption.AllDirectories))
			DirectXmlLoader.LoadDefs(file);
		// References are set only after every file is read, so a def may name one from any file.
		DirectXmlLoader.ResolveReferences();
		// Only the Keyed folder itself is read, not its subfolders, and a key repeated in a later
		// file replaces the earlier text.
		foreach (var file in Directory.GetFiles(Path.Combine(modRoot, "Languages", "English", "Keyed"), "*.xml"))
			Translator.LoadKeyed(file);
		// Startup classes run last, once defs and translations exist; RunClassConstructor runs
		// each static constructor at most once.
		foreach (var type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
			RuntimeHelpers.RunClassConstructor(type.TypeHandle);
	}

	/// <summary>A 30 by 30 map with the player, a hostile and the mechanoid factions and two colonists, the second with a bow.</summary>
	public static void NewGame()
	{
		Find.FactionManager = new FactionManager();
		foreach (var def in DefDatabase<FactionDef>.AllDefs) Find.FactionManager.Add(new Faction(def));
		Find.CurrentMap = new Map(30);
		Find.BattleLog = new BattleLog();
		Find.TickManager = new TickManager();
		Find.WindowStack = new WindowStack();
		var colonist = DefDatabase<PawnKindDef>.GetNamed("Colonist");
		var map = Find.CurrentMap;
		GenSpawn.Spawn(PawnGenerator.GeneratePawn(colonist, Faction.OfPlayer), map.Center, map);
		var archer = (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(colonist, Faction.OfPlayer), map.Center + new IntVec3(1, 0, 0), map);
		// This bow is the pawn's first equipment, so it becomes Primary, which Shoot reads.
		archer.equipment.AddEquipment((ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Bow_Short")));
		Log.Message("New game: " + string.Join(", ", map.mapPawns.AllPawnsSpawned.Select(p => p.LabelShort)));
	}

	/// <summary>
	/// A label is "category &gt; name", with the method name used when the name is missing, so
	/// [DebugAction("Crit", "Force")] gives "Crit &gt; Force". Outputs get " (output)" and count as
	/// plain actions. The list is rebuilt by reflection on every call.
	/// </summary>
	static IEnumerable<(string label, MethodInfo method, DebugActionType type)> DebugMenu() =>
		modAssembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)).SelectMany(m =>
			m.GetCustomAttributes<DebugActionAttribute>().Select(a => ($"{a.category} > {a.name ?? m.Name}", m, a.actionType))
			.Concat(m.GetCustomAttributes<DebugOutputAttribute>().Select(a => ($"{a.category} > {a.name ?? m.Name} (output)", m, DebugActionType.Action))));

	/// <summary>
	/// Matches LabelShort without regard to case and takes the first match; with no match it throws
	/// ArgumentException, which Execute reports.
	/// </summary>
	static Pawn PawnNamed(string name) =>
		Find.CurrentMap.mapPawns.AllPawnsSpawned.FirstOrDefault(p => p.LabelShort.Equals(name, StringComparison.OrdinalIgnoreCase))
		?? throw new ArgumentException($"no spawned pawn named {name}");

	/// <summary>Runs one typed command; false when it is "quit".</summary>
	public static bool Execute(string line)
	{
		// Empty pieces are dropped, so extra spaces are ignored and a blank line does nothing.
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		// Only argument, index, format and invalid-operation errors are caught and printed. Other
		// exceptions end the program, including the TargetInvocationException that wraps an error
		// thrown inside a debug action started by run.
		try
		{
			switch (words[0].ToLowerInvariant())
			{
				case "quit": return false;
				case "help":
					Console.WriteLine("actions | run <label> [on <pawn>] | pawns | melee <a> <b> | shoot <a> <b> | tick <n> | log\n"
						+ "settings | slider <row> <value> | check <row> | click <row> | confirm | close | quit");
					break;
				case "actions":
					foreach (var (label, _, type) in DebugMenu()) Console.WriteLine($"{label}{(type == DebugActionType.ToolMapForPawns ? " [on <pawn>]" : "")}");
					break;
				// Passes the raw text after "run", so a label keeps its inner spaces.
				case "run": Run(line.Trim().Substring(3).Trim()); break;
				case "pawns":
					foreach (var p in Find.CurrentMap.mapPawns.AllPawnsSpawned)
						Console.WriteLine($"{p.LabelShort} ({p.def.defName}, {p.Faction}) at {p.Position}, health {p.health.summaryHealth.SummaryHealthPercent:P0}{(p.equipment.Primary != null ? ", " + p.equipment.Primary.def.defName : "")}");
					break;
				// A missing pawn name indexes past the end of words and is reported as an error.
				case "melee": PawnNamed(words[1]).meleeVerbs.TryMeleeAttack(PawnNamed(words[2])); break;
				case "shoot": Shoot(PawnNamed(words[1]), PawnNamed(words[2])); break;
				case "tick":
					for (int i = int.Parse(words[1]); i > 0; i--) Find.TickManager.DoSingleTick();
					Console.WriteLine($"tick {Find.TickManager.TicksGame}");
					break;
				case "log":
					foreach (var entry in Find.BattleLog.entries) Console.WriteLine(entry.ToGameStringFromPOV(null));
					break;
				case "settings":
					// The base SettingsCategory returns "", so only a mod that overrides it is
					// chosen; if none does, First throws InvalidOperationException.
					var mod = Mods.First(m => m.SettingsCategory() != "");
					Find.WindowStack.Add(new Dialog_ModSettings(mod));
					Draw();
					break;
				// The value is parsed with the invariant culture, so "0.5" works in any locale,
				// and is stored under its row number for the next Draw.
				case "slider": Listing_Standard.Input[int.Parse(words[1])] = float.Parse(words[2], CultureInfo.InvariantCulture); Draw(); break;
				case "check":
				case "click": Listing_Standard.Input[int.Parse(words[1])] = true; Draw(); break;
				case "confirm":
					// With no message box open, Last throws and the error is printed.
					var box = Find.WindowStack.Windows.OfType<Dialog_MessageBox>().Last();
					box.buttonAAction();
					box.Close();
					Draw();
					break;
				case "close":
					Find.WindowStack.Windows.Last().Close();
					Draw();
					break;
				default: Console.WriteLine($"unknown command {words[0]}; type help"); break;
			}
		}
		catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is InvalidOperationException)
		{
			Console.WriteLine("error: " + e.Message);
		}
		return true;
	}

	static void Run(string text)
	{
		// The pawn is whatever follows the last " on ", so "Force crit on ann" gives the label
		// "Force crit" and the pawn "ann".
		int on = text.LastIndexOf(" on ", StringComparison.OrdinalIgnoreCase);
		string label = on >= 0 ? text.Substring(0, on) : text;
		// A label matches in full or by its part after "> ", with or without " (output)".
		var matches = DebugMenu().Where(a => a.label.Equals(label, StringComparison.OrdinalIgnoreCase) || a.label.EndsWith("> " + label, StringComparison.OrdinalIgnoreCase) || a.label.EndsWith("> " + label + " (output)", StringComparison.OrdinalIgnoreCase)).ToList();
		if (matches.Count != 1) throw new ArgumentException($"{matches.Count} debug actions match \"{label}\"; type actions");
		var (_, method, type) = matches[0];
		// Pawn tools get the named pawn as their only argument; every other action is invoked with
		// none.
		if (type == DebugActionType.ToolMapForPawns)
			method.Invoke(null, new object[] { on >= 0 ? PawnNamed(text.Substring(on + 4).Trim()) : throw new ArgumentException("this tool needs: on <pawn>") });
		else method.Invoke(null, null);
	}

	/// <summary>The pawn's weapon launches its projectile at the target, as a ranged attack does.</summary>
	static void Shoot(Pawn shooter, Pawn target)
	{
		var weapon = shooter.equipment.Primary ?? throw new ArgumentException($"{shooter.LabelShort} has no weapon");
		// If the weapon has no verbs, Verbs[0] throws ArgumentOutOfRangeException, an
		// ArgumentException that Execute reports.
		var projectile = (Projectile)GenSpawn.Spawn(weapon.def.Verbs[0].defaultProjectile, shooter.Position, shooter.Map);
		// Launch only starts the flight; the damage comes later from Projectile.Tick when
		// ticksToImpact runs out.
		projectile.Launch(shooter, shooter.DrawPos, new LocalTargetInfo(target), new LocalTargetInfo(target), ProjectileHitFlags.IntendedTarget, false, weapon);
	}

	/// <summary>Draws the top window once to take the typed input, then every open window as text.</summary>
	static void Draw()
	{
		var rect = new Rect(0f, 0f, 860f, 640f);
		Find.WindowStack.Windows.LastOrDefault()?.DoWindowContents(rect);
		// Cleared after the first pass, so the typed values reach only that pass.
		Listing_Standard.Input.Clear();
		Listing_Standard.Print = true;
		// Loops over a copy, so a window that opens or closes while drawing does not break the
		// loop.
		foreach (var window in Find.WindowStack.Windows.ToList()) window.DoWindowContents(rect);
		Listing_Standard.Print = false;
	}
}
