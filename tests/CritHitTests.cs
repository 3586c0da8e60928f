/*
 * Tests of the mod's jobs, run through the example host on the game stand-in, as a user runs
 * them, then of the rules a roll rests on. The mod is loaded once (Harmony patches apply once);
 * each test starts a new game.
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;
using Zalvilor.CritHit;
using Zalvilor.CritHit.Core;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModFixture
{
	public readonly StringWriter Output = new StringWriter();
	public readonly string LoadLog;
	public readonly float LoadedChance, StartupStatChance;

	public ModFixture()
	{
		// Each fixture gets its own temporary config folder, so the settings file written below is
		// the only one the loader can find.
		GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "CritHitTests" + Guid.NewGuid());
		Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
		string root = GameHost.FindModRoot();
		// The saved settings file is written before GameHost.Start, so loading must read
		// baseChance 0.07 from it; the file name is built from the mod root's folder name and
		// "CritHitMod", the same two values ReadModSettings is given later.
		File.WriteAllText(Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{Path.GetFileName(root)}_CritHitMod.xml"),
			"<SettingsBlock><ModSettings><baseChance>0.07</baseChance></ModSettings></SettingsBlock>");
		Console.SetOut(Output);
		GameHost.Start(root, false);
		// The load log, the loaded chance and the stat default are captured here because every
		// test constructor resets settings and reapplies stat values, which would overwrite what
		// loading produced.
		LoadLog = Output.ToString();
		LoadedChance = CritHitMod.Settings.baseChance;
		StartupStatChance = StatDefOf_Zalvilor.CriticalHitChance.defaultBaseValue;
	}
}

public class CritHitTests : IClassFixture<ModFixture>
{
	readonly ModFixture fx;
	readonly string c1, c2;

	/// <summary>
	/// xUnit builds a new instance for each test, so this runs before every test: it clears the
	/// Anomaly flag and the forced-crit flag, restores default settings, pushes them into the stat
	/// defs and starts a fresh game.
	/// </summary>
	public CritHitTests(ModFixture fx)
	{
		this.fx = fx;
		ModsConfig.AnomalyActive = false;
		DebugFlags.ForceNextCrit = false;
		CritHitMod.Settings.ResetToDefaults();
		Config.ApplyStatBaseValues();
		GameHost.NewGame();
		// The first two spawned pawns of the new game stand in for C1 and C2; their generated
		// names carry a thing ID number, so they differ between games.
		c1 = Find.CurrentMap.mapPawns.AllPawnsSpawned[0].LabelShort;
		c2 = Find.CurrentMap.mapPawns.AllPawnsSpawned[1].LabelShort;
	}

	/// <summary>
	/// Swaps the C1 and C2 placeholders for the real pawn names on the way in and back to the
	/// placeholders on the way out, so assertions stay the same whatever IDs the pawns got; the
	/// buffer is cleared first, so only this call's output is returned.
	/// </summary>
	string Run(params string[] lines)
	{
		fx.Output.GetStringBuilder().Clear();
		foreach (var line in lines) GameHost.Execute(line.Replace("C1", c1).Replace("C2", c2));
		return fx.Output.ToString().Replace(c1, "C1").Replace(c2, "C2");
	}

	Pawn P(string name) => Find.CurrentMap.mapPawns.AllPawnsSpawned.First(p => p.LabelShort == name.Replace("C1", c1).Replace("C2", c2));

	/// <summary>
	/// Spawns a pawn of the named kind and faction two cells north of the map center.
	/// </summary>
	static Pawn Spawn(string kind, string faction)
	{
		var pawn = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed(kind), Find.FactionManager.AllFactions.First(f => f.def.defName == faction));
		return (Pawn)GenSpawn.Spawn(pawn, Find.CurrentMap.Center + new IntVec3(0, 0, 2), Find.CurrentMap);
	}

	[Fact]
	public void LoadReadsSavedSettingsAndPatches()
	{
		// Checks the three effects of loading: the init log line, the saved 0.07 chance, and a
		// Harmony prefix on Thing.TakeDamage.
		Assert.Contains("[TEST](mod) called => phase: initialized", fx.LoadLog);
		Assert.Equal(0.07f, fx.LoadedChance, 4);
		Assert.NotEmpty(HarmonyLib.Harmony.GetPatchInfo(typeof(Thing).GetMethod(nameof(Thing.TakeDamage))).Prefixes);
	}

	[Fact]
	public void StartupAppliesSettingsToStatDefs()
	{
		Assert.Equal(0.07f, fx.StartupStatChance, 4);
		CritHitMod.Settings.baseDodge = 0.2f;
		Config.ApplyStatBaseValues();
		Assert.Equal(0.2f, StatDefOf_Zalvilor.CriticalHitDodge.defaultBaseValue);
		// The stat default set at startup is checked alongside live reapplication: after the
		// constructor's reset the chance is back to 3%, while the new 20% dodge shows up in the
		// inspection.
		Assert.Contains("chance: 3.00 %, dodge: 20.00 %, factor: 3.00", Run("run Inspect crit stats on C1"));
	}

	[Fact]
	public void ForcedMeleeCritMultipliesDamageAndShowsIt()
	{
		string output = Run("run Force next attack to critical", "melee C1 C2", "log");
		// With the default crit damage factor of 3, the forced crit turns the plain hit's 8.0 into
		// 24.0; the later plain melee checks that the forced flag was used up by one attack.
		Assert.Contains("C2 takes 24.0 Blunt damage from C1", output);
		Assert.Contains("[mote] \"Critical!\"", output);
		Assert.Contains("[sound] MeleeHit_Big", output);
		Assert.Contains("[message NeutralEvent] C1 landed a critical hit on C2!", output);
		Assert.Contains("[battle log] C1 landed a critical hit on C2!", output);
		Assert.Contains("C2 takes 8.0 Blunt damage", Run("melee C1 C2"));
	}

	[Fact]
	public void ForcedProjectileCritUsesLauncherAsAttacker()
	{
		// The projectile must not hit on the first tick; damage and the crit message, credited to
		// the launcher C2, are expected only after 20 more ticks, as 11.0 becomes 33.0.
		string output = Run("run Force next attack to critical", "shoot C2 C1", "tick 1");
		Assert.DoesNotContain("takes", output);
		output = Run("tick 20");
		Assert.Contains("C1 takes 33.0 Arrow damage from C2", output);
		Assert.Contains("C2 landed a critical hit on C1!", output);
		Assert.Contains("C1 takes 11.0 Arrow damage", Run("shoot C2 C1", "tick 20"));
	}

	[Fact]
	public void SettingsWindowChangesSavesAndResets()
	{
		// Row 7 is the damage-factor slider, set to 5, and its value shows on label row 6; row 12
		// is the ranged checkbox, toggled off; closing the window writes the settings, which the
		// read-back from disk then checks.
		string output = Run("settings", "slider 7 5", "check 12", "close");
		Assert.Contains("[6] Base crit damage factor: x5.00", output);
		Assert.Contains("[12] Apply to ranged attacks [ ]", output);
		Assert.DoesNotContain("Zalvilor_CritHit_", output);
		Assert.Equal(5f, StatDefOf_Zalvilor.CriticalHitDamageFactor.defaultBaseValue);
		var saved = LoadedModManager.ReadModSettings<CritHitSettings>(Path.GetFileName(GameHost.FindModRoot()), "CritHitMod");
		Assert.Equal(5f, saved.baseDamageFactor);
		Assert.False(saved.applyToRanged);

		// Row 23 opens a confirmation: settings must stay unchanged until "confirm", after which
		// the factor is back to 3 and reapplied to the stat def.
		Run("settings", "click 23");
		Assert.Equal(5f, CritHitMod.Settings.baseDamageFactor);
		Assert.Contains("x3.00", Run("confirm", "close"));
		Assert.Equal(3f, StatDefOf_Zalvilor.CriticalHitDamageFactor.defaultBaseValue);
	}

	[Fact]
	public void SmokeTestAndDumpPrintSettings()
	{
		string output = Run("run Smoke test", "run DumpModState");
		Assert.Contains("[TEST](smoke-test) return => baseChance: 3.0 %", output);
		Assert.Contains("[TEST](dump-mod-state) return => baseChance: 3.0 %", output);
	}

	[Fact]
	public void CalcFinalSkipsWithoutHostileAndRollsAgainstOne()
	{
		// With no hostile pawn on the map the calculation is skipped; a spawned pirate gives a
		// final chance equal to the default 3%.
		Assert.Contains("result: SKIP", Run("run Calc final vs nearest hostile on C1"));
		Spawn("Pirate", "Pirate");
		Assert.Contains("final: 3.00 %", Run("run Calc final vs nearest hostile on C1"));
	}

	[Fact]
	public void TestActionsLogOk()
	{
		// The first ranged check runs before any ticks and is expected to FAIL, since the shot has
		// not landed; after 30 ticks the same check gives OK.
		string output = Run("run Test: simulate crit roll", "run Test: spawn arena and melee crit attack",
			"run Test: verify ranged damage applied", "run Test: spawn arena and ranged crit attack", "tick 30", "run Test: verify ranged damage applied");
		Assert.Contains("(simulate-crit-roll) return => forced: True", output);
		Assert.Contains("(melee humanlike) return => result: OK", output);
		Assert.Contains("(ranged damage applied) return => result: FAIL", output);
		Assert.Contains("(ranged damage applied) return => result: OK", output);
	}

	[Theory]
	[InlineData(false, "(entity attacker) return => result: SKIP", "(entity ranged setup) return => result: SKIP")]
	[InlineData(true, "(entity attacker) return => result: OK", "projectile: Spine_Gorehulk")]
	public void KindAttackersCrit(bool anomaly, string entityMelee, string entityRanged)
	{
		// Entity attackers are expected to crit only with Anomaly active; without it both entity
		// tests report SKIP, and the Gorehulk battle-log line appears exactly when Anomaly is on.
		ModsConfig.AnomalyActive = anomaly;
		string output = Run("run Test: animal attacker melee crit", "run Test: insectoid attacker melee crit", "run Test: mech attacker melee crit",
			"run Test: entity attacker melee crit", "run Test: mech ranged attacker crit", "tick 40", "run Test: insectoid ranged attacker crit",
			"run Test: entity ranged attacker crit", "tick 40");
		foreach (var kind in new[] { "animal", "insectoid", "mech" }) Assert.Contains($"({kind} attacker) return => result: OK", output);
		Assert.Contains(entityMelee, output);
		Assert.Contains(entityRanged, output);
		Assert.Contains("(insectoid ranged setup) return => result: SKIP", output);
		Assert.Matches(@"\[battle log\] Mech_Lancer\d+ landed a critical hit", output);
		Assert.Equal(anomaly, System.Text.RegularExpressions.Regex.IsMatch(output, @"\[battle log\] Gorehulk\d+ landed a critical hit"));
	}

	[Fact]
	public void ToggleOffTestsLogOk()
	{
		ModsConfig.AnomalyActive = true;
		foreach (var setting in new[] { "applyToMelee", "applyToRanged", "allowAttackerAnimal", "allowAttackerMech", "allowAttackerInsectoid", "allowAttackerEntity" })
			Assert.Contains($"(toggle off {setting}) return => result: OK", Run("run Test: toggle off " + setting));
		// Each toggle-off test must leave its setting as it found it, so applyToMelee and
		// allowAttackerEntity read true afterwards.
		Assert.True(CritHitMod.Settings.applyToMelee && CritHitMod.Settings.allowAttackerEntity);
	}

	[Fact]
	public void RollFiltersBlockEvenForcedCrits()
	{
		Pawn a = P("C1"), d = P("C2");
		DebugFlags.ForceNextCrit = true;
		// Even with a crit forced, attacking oneself or a null defender never crits, and with
		// applyToRanged off a roll with false as the last argument is blocked.
		Assert.False(CritResolver.Roll(a, a, null, true).IsCritical);
		Assert.False(CritResolver.Roll(a, null, null, true).IsCritical);
		CritHitMod.Settings.applyToRanged = false;
		Assert.False(CritResolver.Roll(a, d, null, false).IsCritical);
		// Blocked rolls leave the forced flag set; only the roll that actually crits clears it,
		// with the default factor of 3.
		Assert.True(DebugFlags.ForceNextCrit);
		var res = CritResolver.Roll(a, d, null, true);
		Assert.True(res.IsCritical);
		Assert.Equal(3f, res.DamageFactor);
		Assert.False(DebugFlags.ForceNextCrit);
	}

	[Fact]
	public void FinalChanceIsChanceLessDodgeUnderCap()
	{
		// The final chance is chance less dodge, held under the cap: 0.5 - 0.2 = 0.3 under a cap
		// of 1, and 0.3 cut to 0.25 by a 0.25 cap.
		Assert.Equal(0.3f, CritChanceCalculator.CalcFinal(0.5f, 0.2f, 1f), 5);
		Assert.Equal(0.25f, CritChanceCalculator.CalcFinal(0.5f, 0.2f, 0.25f), 5);
		CritHitMod.Settings.baseChance = 0.1f;
		CritHitMod.Settings.baseDodge = 0.4f;
		Config.ApplyStatBaseValues();
		// A 10% chance against a 40% dodge leaves nothing to roll for (0.1 - 0.4 is below zero),
		// so 50 rolls in a row must all miss.
		for (int i = 0; i < 50; i++) Assert.False(CritResolver.Roll(P("C1"), P("C2"), null, true).IsCritical);
		CritHitMod.Settings.baseChance = 1f;
		CritHitMod.Settings.baseDodge = 0f;
		CritHitMod.Settings.chanceCap = 0.6f;
		Config.ApplyStatBaseValues();
		// A 100% chance with no dodge is held to the 0.6 cap.
		Assert.Equal(0.6f, CritResolver.Roll(P("C1"), P("C2"), null, true).FinalChance, 5);
	}

	[Theory]
	[InlineData("Wolf_Timber", false, true)]
	[InlineData("Megaspider", false, true)]
	[InlineData("Mech_Scyther", false, true)]
	[InlineData("Fingerspike", true, true)]
	[InlineData("Fingerspike", false, false)]
	public void AttackerKindSwitches(string kind, bool anomaly, bool blocked)
	{
		ModsConfig.AnomalyActive = anomaly;
		// Every kind is spawned into the Mechanoid faction, so only the pawn's kind decides the
		// result; a Fingerspike is blocked only when Anomaly is active, and a colonist stays
		// allowed with all four switches off.
		var attacker = Spawn(kind, "Mechanoid");
		var s = CritHitMod.Settings;
		Assert.True(Config.IsAttackerKindAllowed(attacker));
		s.allowAttackerAnimal = s.allowAttackerMech = s.allowAttackerInsectoid = s.allowAttackerEntity = false;
		Assert.Equal(!blocked, Config.IsAttackerKindAllowed(attacker));
		Assert.True(Config.IsAttackerKindAllowed(P("C1")));
	}

	[Fact]
	public void PresentationSettingsHideTheirParts()
	{
		var s = CritHitMod.Settings;
		s.showCritMote = s.showCritSound = s.showBattleLog = false;
		string output = Run("run Force next attack to critical", "melee C1 C2");
		Assert.Contains("24.0 Blunt", output);
		Assert.DoesNotContain("[mote]", output);
		Assert.DoesNotContain("[sound]", output);
		Assert.DoesNotContain("[battle log]", output);
		// With the battle-log setting off, no entry may reach the game's battle log, not just the
		// printed output.
		Assert.Empty(Find.BattleLog.entries);
	}
}
