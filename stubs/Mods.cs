/*
 * Stand-in of the game's mod loading and settings: the Mod base class, mod content packs, and
 * mod settings saved to and read from an XML file in the config folder by Scribe_Values.
 * Not the game: only what the mod's code and the example host call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
	/// <summary>
	/// Imitates mod loading and settings. GetSettings reads a Mod's settings once from
	/// Mod_&lt;folder&gt;_&lt;class&gt;.xml in the config folder, and Write saves them back through
	/// Scribe_Values.
	/// </summary>
	public class ModContentPack
	{
		public string RootDir { get; }
		public string PackageId { get; }
		public string Name { get; }

		public ModContentPack(string rootDir, string packageId, string name)
		{
			RootDir = rootDir;
			PackageId = packageId;
			Name = name;
		}

		public string FolderName => Path.GetFileName(RootDir.TrimEnd(Path.DirectorySeparatorChar));
	}

	public abstract class Mod
	{
		ModSettings modSettings;

		public ModContentPack Content { get; }

		protected Mod(ModContentPack content) => Content = content;

		public T GetSettings<T>() where T : ModSettings, new()
		{
			if (modSettings == null)
			{
				modSettings = LoadedModManager.ReadModSettings<T>(Content.FolderName, GetType().Name);
				modSettings.Mod = this;
			}
			return (T)modSettings;
		}

		public virtual string SettingsCategory() => "";

		public virtual void DoSettingsWindowContents(Rect inRect) { }

		public virtual void WriteSettings() => modSettings?.Write();
	}

	public abstract class ModSettings
	{
		public Mod Mod { get; internal set; }

		public virtual void ExposeData() { }

		public void Write() => LoadedModManager.WriteModSettings(Mod.Content.FolderName, Mod.GetType().Name, this);
	}

	public static class GenFilePaths
	{
		public static string ConfigFolderPath { get; set; } = Path.Combine(Path.GetTempPath(), "CritHitConfig");
	}

	public static class LoadedModManager
	{
		static string SettingsFile(string modIdentifier, string modHandleName) =>
			Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{modIdentifier}_{modHandleName}.xml");

		public static T ReadModSettings<T>(string modIdentifier, string modHandleName) where T : ModSettings, new()
		{
			var settings = new T();
			string file = SettingsFile(modIdentifier, modHandleName);
			if (!File.Exists(file)) return settings;
			Scribe.mode = LoadSaveMode.LoadingVars;
			Scribe.node = XDocument.Load(file).Root.Element("ModSettings");
			settings.ExposeData();
			Scribe.mode = LoadSaveMode.Inactive;
			return settings;
		}

		public static void WriteModSettings(string modIdentifier, string modHandleName, ModSettings settings)
		{
			Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
			Scribe.mode = LoadSaveMode.Saving;
			Scribe.node = new XElement("ModSettings");
			settings.ExposeData();
			string file = SettingsFile(modIdentifier, modHandleName);
			new XDocument(new XElement("SettingsBlock", Scribe.node)).Save(file);
			Scribe.mode = LoadSaveMode.Inactive;
			Log.Message($"Saved mod settings to {file}");
		}
	}

	public enum LoadSaveMode { Inactive, Saving, LoadingVars }

	public static class Scribe
	{
		public static LoadSaveMode mode;
		internal static XElement node;
	}

	public static class Scribe_Values
	{
		/// <summary>
		/// Saving writes every value and ignores defaultValue and forceSave. RimWorld skips a value
		/// equal to its default unless forceSave is set.
		/// </summary>
		public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
		{
			if (Scribe.mode == LoadSaveMode.Saving)
				Scribe.node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				var el = Scribe.node?.Element(label);
				value = el == null ? defaultValue : (T)Convert.ChangeType(el.Value, typeof(T), CultureInfo.InvariantCulture);
			}
		}
	}
}
