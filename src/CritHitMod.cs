/*
 * Sets up the mod: it loads the settings into a static property that the other classes read,
 * applies the Harmony patches and routes the settings window to CritHitSettingsUI. Whenever the
 * settings are saved, it copies the base values into the stat defs again.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace Zalvilor.CritHit
{
	public class CritHitMod : Mod
	{
		public static CritHitSettings Settings { get; private set; }

		public CritHitMod(ModContentPack content) : base(content)
		{
			Settings = GetSettings<CritHitSettings>();
			var harmony = new Harmony("zalvilor.crithit");
			harmony.PatchAll();
			MyLog.Message("[TEST](mod) called => phase: initialized");
		}

		public override string SettingsCategory() => "Zalvilor.CritHit";

		public override void DoSettingsWindowContents(Rect inRect)
		{
			CritHitSettingsUI.Draw(inRect);
		}

		public override void WriteSettings()
		{
			base.WriteSettings();
			// Runs after the save, so values changed in the window reach the stat defs without
			// waiting for the next Bootstrap run.
			Config.ApplyStatBaseValues();
		}
	}
} 
