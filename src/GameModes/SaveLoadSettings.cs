/*
 * Menu sources for loading and saving GameSettings as XML files in user storage. A static
 * XmlSerializer and a static dictionary of settings snapshots keyed by display name are shared by
 * every instance. Menu labels compare the live settings with these snapshots to show Loaded or
 * Saved. LoadFileSettings builds a load entry for each .flex file and for four built-in modes, and
 * SaveFileSettings offers one entry that writes the live settings to the Custom file. Loading
 * copies values into the shared GameSettings object through SettingsReflector.Update, so the
 * object held elsewhere keeps its identity.
 */
using System;
using System.Collections.Generic;
using Quaronix.Flex.Menu;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Quaronix.Flex.GameModes
{
	public abstract class SaveLoadSettings : IMenu
	{
		public abstract string GetDisplayValue(string property);

		public abstract IEnumerable<IMenuItem> GetMenuEntries();

		#region static

		protected const string extension = ".flex";
		protected const string customFileName = "Custom";
		private static XmlSerializer gameSerializer;

		static SaveLoadSettings()
		{
			// The static constructor runs before first use, so the serializer and dictionary exist
			// before any instance constructor starts filling them.
			gameSerializer = new XmlSerializer(typeof(GameSettings));

			savedSettings = new Dictionary<string, GameSettings>();
		}

		#endregion

		private GameSettings gameSettings;
		private Storage storage;
		protected static Dictionary<string, GameSettings> savedSettings;

		protected SaveLoadSettings(GameSettings gameSettings, Storage storage)
		{
			this.gameSettings = gameSettings;
			this.storage = storage;
		}

		private void Save()
		{
			storage.ActOnUserContainer(container => Save(container));
		}

		private void Save(StorageContainer container)
		{
			string fileName = customFileName + extension;

			Storage.WriteUserFile(container, fileName, stream =>
			{
				gameSerializer.Serialize(stream, gameSettings);
			});

			// A separate object is stored so that later edits to the live settings do not alter
			// the saved snapshot the Saved label compares against.
			GameSettings forSmallStorage = new GameSettings();
			SettingsReflector.Update(forSmallStorage, gameSettings);
			savedSettings[customFileName] = forSmallStorage;
		}

		public GameSettings Read(string fileName, StorageContainer container)
		{
			GameSettings ret = null;
			// FileMode.Open throws if the file is missing, and any deserialization failure passes
			// up to the caller.
			using (Stream stream = container.OpenFile(fileName, FileMode.Open, FileAccess.Read))
			{
				ret = (GameSettings)gameSerializer.Deserialize(stream);
			}

			return ret;
		}

		#region menu

		#region static

		public class StaticSettings : IMenu
		{
			private GameSettings gameSettings;

			public StaticSettings(GameSettings gameSettings)
			{
				this.gameSettings = gameSettings;
			}

			public void Default()
			{
				SettingsReflector.Update(gameSettings, new GameSettings());
			}

			public void Random()
			{
				GameSettings random = SettingsReflector.Random();

				SettingsReflector.Update(gameSettings, random);
			}

			public IEnumerable<IMenuItem> GetMenuEntries()
			{
				yield return new DynamicTextAction(
					"Load",
					delegate { return "Normal [" + NormalLoadedStatus() + "]"; },
					Default,
					"Loads the default settings");

				yield return new TextAction(
					"Load", 
					"Random",
					Random,
					"Sets all of the options to be random values");
			}

			private string NormalLoadedStatus()
			{
				// Normal reads Loaded only when the live settings compare equal to a freshly
				// constructed GameSettings.
				bool isLoaded = SettingsReflector.AreEqual(gameSettings, new GameSettings());
				if (!isLoaded) 
				{
					return "Not Loaded"; 
				}

				return "Loaded";
			}
		}

		#endregion

		public class LoadFileSettings : SaveLoadSettings
		{
			private Dictionary<DynamicTextAction, Action> settingActions;

			public LoadFileSettings(GameSettings gameSettings, Storage storage)
				: base(gameSettings, storage)
			{
				settingActions = new Dictionary<DynamicTextAction, Action>();

				storage.ActOnUserContainer(container =>
				{
					// Custom is created first, so it appears in the file listing below and has a
					// snapshot in savedSettings.
					EnsureCustomExists(container);

					AddFilesFromDirectory(container);
				});

				AddCodeItem(new NamedModes.TripleColor());
				AddCodeItem(new NamedModes.FourSquare());
				AddCodeItem(new NamedModes.Easy());
				AddCodeItem(new NamedModes.Alleytris());
			}

			private void EnsureCustomExists(StorageContainer container)
			{
				string fileName = customFileName + extension;
				bool exists = container.FileExists(fileName);
				if (!exists)
				{
					Save(container);
				}
			}

			private void AddFilesFromDirectory(StorageContainer container)
			{
				string[] files = container.GetFileNames("*" + extension);

				foreach (var file in files)
				{
					string displayName = Path.GetFileNameWithoutExtension(file);
					Storage innerStorage = new Storage(container.StorageDevice);
					// The settings getter below reads the file at once through the still-open
					// container, because AddItem calls it immediately. The load action instead
					// opens the device's user container again each time it runs.
					Action action = () => innerStorage.ActOnUserContainer(innerContainer => Load(file, innerContainer));
					AddItem(displayName, action, delegate
					{
						return Read(file, container);
					});
				}
			}

			private void AddCodeItem(NamedModes.NamedMode mode)
			{
				AddItem(mode.Name, () => SettingsReflector.Update(gameSettings, mode.Settings), () => mode.Settings);
			}

			private void AddItem(string displayName, Action action, Func<GameSettings> settingGetter)
			{
				DynamicTextAction textAction = new DynamicTextAction(
						"Load",
						() => displayName + " [" + GetDisplayValue(displayName) + "]",
						action,
						"Loads the " + displayName + " options set.");

				// savedSettings is indexed rather than added, so a file and a built-in mode with
				// the same display name share one snapshot. The built-in modes are added last, so
				// their snapshot wins.
				settingActions.Add(textAction, action);
				savedSettings[displayName] = settingGetter();
			}

			private void Load(string fileName, StorageContainer container)
			{
				GameSettings read = Read(fileName, container);

				SettingsReflector.Update(gameSettings, read);
			}

			/// <summary>
			/// Entries come from the dictionary's keys, whose order Dictionary does not guarantee.
			/// </summary>
			public override IEnumerable<IMenuItem> GetMenuEntries()
			{
				foreach (var key in settingActions.Keys)
				{
					yield return key;
				}
			}

			public override string GetDisplayValue(string displayName)
			{
				// Throws KeyNotFoundException for a name that was never passed through AddItem.
				bool isSaved = SettingsReflector.AreEqual(gameSettings, savedSettings[displayName]);
				if (!isSaved)
				{
					return "Not Loaded";
				}
				return "Loaded";
			}
		}

		public class SaveFileSettings : SaveLoadSettings
		{
			public SaveFileSettings(GameSettings gameSettings, Storage storage) : base(gameSettings, storage) { }

			public override IEnumerable<IMenuItem> GetMenuEntries()
			{
				return new IMenuItem[]
				{
					new DynamicTextAction(
						"Save",
						delegate { return "Save to custom [" + GetDisplayValue(SaveLoadSettings.customFileName) + "]"; },
						Save,
						"Saves the current option set to the \"custom\" saved option set.")
				};
			}

			public override string GetDisplayValue(string property)
			{
				// The parameter is ignored, and the comparison is always against the Custom
				// snapshot, which exists only after a LoadFileSettings has been constructed.
				bool isSaved = SettingsReflector.AreEqual(gameSettings, savedSettings[SaveLoadSettings.customFileName]);
				if (!isSaved)
				{
					return "Not Saved";
				}

				return "Saved";
			}
		}

		#endregion
	}
}
