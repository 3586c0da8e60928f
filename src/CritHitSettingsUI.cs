/*
 * Draws the settings window as a scrolling list of sliders and checkboxes. They write straight
 * into the shared settings object by reference. The scroll view needs the content height before
 * anything is drawn, so each frame uses the height measured at the end of the previous frame.
 * Edits reach the stat defs only when the settings are saved or a confirmed reset runs.
 */
using UnityEngine;
using Verse;

namespace Zalvilor.CritHit
{
	public static class CritHitSettingsUI
	{
		/// <summary>
		/// Static, so the scroll offset survives between redraws of the window.
		/// </summary>
		static Vector2 scrollPosition;
		/// <summary>
		/// Starts at zero, so the scroll range on the first frame is off until Draw records the
		/// real height.
		/// </summary>
		static float scrollHeight;

		public static void Draw(Rect inRect)
		{
			var s = CritHitMod.Settings;
			var view = new Rect(0f, 0f, inRect.width - 16f, scrollHeight);
			Widgets.BeginScrollView(inRect, ref scrollPosition, view, true);
			// The listing gets a near-unlimited height so rows are never cut off. The height
			// actually used is read back afterwards.
			var l = view; l.height = 99999f;
			var lst = new Listing_Standard();
			lst.Begin(l);

			lst.Label("Zalvilor_CritHit_Settings_Section_Base".Translate());
			DrawSliderPercent(lst, "Zalvilor_CritHit_Settings_BaseChance_Label", ref s.baseChance, 0f, 1f);
			DrawSliderPercent(lst, "Zalvilor_CritHit_Settings_BaseDodge_Label", ref s.baseDodge, 0f, 1f);
			DrawSliderFloat(lst, "Zalvilor_CritHit_Settings_BaseDamageFactor_Label", ref s.baseDamageFactor, 1f, 10f, "F2");
			DrawSliderPercent(lst, "Zalvilor_CritHit_Settings_ChanceCap_Label", ref s.chanceCap, 0f, 1f);
			lst.GapLine();

			lst.Label("Zalvilor_CritHit_Settings_Section_Scope".Translate());
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_ApplyToMelee_Label".Translate(), ref s.applyToMelee);
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_ApplyToRanged_Label".Translate(), ref s.applyToRanged);
			lst.GapLine();

			lst.Label("Zalvilor_CritHit_Settings_Section_AttackerKind".Translate());
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_AllowAnimal_Label".Translate(), ref s.allowAttackerAnimal);
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_AllowMech_Label".Translate(), ref s.allowAttackerMech);
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_AllowInsectoid_Label".Translate(), ref s.allowAttackerInsectoid);
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_AllowEntity_Label".Translate(), ref s.allowAttackerEntity);
			lst.GapLine();

			lst.Label("Zalvilor_CritHit_Settings_Section_Presentation".Translate());
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_ShowMote_Label".Translate(), ref s.showCritMote);
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_ShowSound_Label".Translate(), ref s.showCritSound);
			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_ShowBattleLog_Label".Translate(), ref s.showBattleLog);
			lst.GapLine();

			lst.CheckboxLabeled("Zalvilor_CritHit_Settings_DeveloperMode_Label".Translate(), ref s.developerMode, "Zalvilor_CritHit_Settings_DeveloperMode_Tooltip".Translate());
			lst.GapLine();

			if (lst.ButtonText("Zalvilor_CritHit_Settings_ResetButton_Label".Translate()))
			{
				// The reset runs only after the player confirms. ApplyStatBaseValues follows it so
				// the stat defs get the restored defaults at once.
				Find.WindowStack.Add(Dialog_MessageBox.CreateConfirmation(
					"Zalvilor_CritHit_Settings_ResetConfirm".Translate(),
					() => { CritHitMod.Settings.ResetToDefaults(); Config.ApplyStatBaseValues(); }, true));
			}

			// Stored for the next frame's view rect.
			scrollHeight = lst.CurHeight;
			lst.End();
			Widgets.EndScrollView();
		}

		private static void DrawSliderPercent(Listing_Standard l, string key, ref float v, float min, float max)
		{
			// The fraction is shown as a percentage: for example, 0.03 becomes "3.0".
			l.Label(key.Translate((v * 100f).ToString("F1")));
			// The slider returns the current value on each draw. Writing it back through ref is
			// what stores it in the settings.
			v = l.Slider(v, min, max);
		}

		private static void DrawSliderFloat(Listing_Standard l, string key, ref float v, float min, float max, string fmt)
		{
			l.Label(key.Translate(v.ToString(fmt)));
			v = l.Slider(v, min, max);
		}
	}
} 
