/*
 * Stand-in of the game's UI, drawn as text: windows on a window stack, the mod settings dialog,
 * a confirmation box, scroll views, and Listing_Standard rows numbered from 1 in drawing order.
 * A row's value is set or clicked through Listing_Standard.Input before a draw; the rows are
 * written out when Listing_Standard.Print is on. Not the game's UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
	public abstract class Window
	{
		public abstract void DoWindowContents(Rect inRect);

		public virtual void PreClose() { }

		public void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this, doCloseSound);
	}

	public class WindowStack
	{
		public readonly List<Window> Windows = new List<Window>();

		public void Add(Window window) => Windows.Add(window);

		public bool TryRemove(Window window, bool doCloseSound = true)
		{
			if (!Windows.Contains(window)) return false;
			window.PreClose();
			Windows.Remove(window);
			return true;
		}
	}

	public class Dialog_ModSettings : Window
	{
		readonly Mod mod;

		public Dialog_ModSettings(Mod mod) => this.mod = mod;

		public override void DoWindowContents(Rect inRect)
		{
			if (Listing_Standard.Print) Console.WriteLine($"== Mod settings: {mod.SettingsCategory()} ==");
			mod.DoSettingsWindowContents(inRect);
		}

		public override void PreClose() => mod.WriteSettings();
	}

	public class Dialog_MessageBox : Window
	{
		public TaggedString text;
		public Action buttonAAction;
		public bool destructive;

		public static Dialog_MessageBox CreateConfirmation(TaggedString text, Action confirmedAct, bool destructive = false) =>
			new Dialog_MessageBox { text = text, buttonAAction = confirmedAct, destructive = destructive };

		public override void DoWindowContents(Rect inRect)
		{
			if (Listing_Standard.Print) Console.WriteLine($"== {text} [confirm] [cancel] ==");
		}
	}

	public static class Widgets
	{
		public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true) { }

		public static void EndScrollView() { }
	}

	public class Listing_Standard
	{
		const float RowHeight = 24f;

		/// <summary>Row number to the value a slider takes, or to anything for a click on a checkbox or button.</summary>
		public static readonly Dictionary<int, object> Input = new Dictionary<int, object>();
		public static bool Print;

		int row;
		float curY;

		public float CurHeight => curY;

		public void Begin(Rect rect) { row = 0; curY = 0f; }

		public void End() { }

		int NextRow(string text)
		{
			row++;
			curY += RowHeight;
			if (Print) Console.WriteLine($"  [{row}] {text}");
			return row;
		}

		bool Take(int r, out object value) => Input.Remove(r, out value);

		public void Label(string label, float maxHeight = -1f, string tooltip = null) => NextRow(label);

		public void GapLine(float gapHeight = 12f)
		{
			curY += gapHeight;
			if (Print) Console.WriteLine("  ----");
		}

		public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
		{
			if (Take(row + 1, out _)) checkOn = !checkOn;
			NextRow($"{label} [{(checkOn ? "x" : " ")}]" + (tooltip != null ? $" ({tooltip})" : ""));
		}

		public bool ButtonText(string label, string highlightTag = null)
		{
			bool clicked = Take(row + 1, out _);
			NextRow($"<{label}>");
			return clicked;
		}

		public float Slider(float val, float min, float max)
		{
			if (Take(row + 1, out var input)) val = Math.Clamp(Convert.ToSingle(input), min, max);
			NextRow($"slider {min}..{max} = {val:0.###}");
			return val;
		}
	}
}
