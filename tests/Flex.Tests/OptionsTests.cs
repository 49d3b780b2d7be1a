/*
 * Drives the options menu through the shared game fixture. It checks that presets, random settings
 * and saved files load into the live menu settings, and that each item's display value shows
 * whether it is loaded or saved. The first test deletes a leftover file, saves to Custom.flex,
 * then writes its own file into the storage folder and reopens the options screen so that file is
 * listed. The second captures console output to catch the purchase prompt, then turns trial mode
 * off by reflection to step settings up and down. It restores trial mode in a finally block, so
 * later tests on the same fixture still see it on.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Quaronix.Flex.GameModes;
using Xunit;

namespace Quaronix.Flex.Tests
{
    public class OptionsTests : GameTest
    {
        public OptionsTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Reads the menu settings on every access, so assertions see the changes made by choosing
        /// menu items.
        /// </summary>
        private GameSettings Settings { get { return App.MenuSettings; } }

        [Fact]
        public void LoadsNormalRandomPresetsAndFilesAndSavesToCustom()
        {
            Run(() =>
            {
                // Clears any file left by an earlier run, so the Mine item stays unlisted until
                // this test writes the file below. File.Delete does not throw when the file is
                // missing.
                File.Delete(Path.Combine(fixture.StorageFolder, "Mine.flex"));
                OnMenu();
                Choose("Options");
                Assert.StartsWith("Normal [Loaded]", Item("Normal").DisplayValue);

                Choose("Random");
                // Random settings are expected to differ from the defaults, and the Normal item
                // then reports that it is no longer loaded.
                Assert.False(SettingsReflector.AreEqual(Settings, new GameSettings()));
                Assert.StartsWith("Normal [Not Loaded]", Item("Normal").DisplayValue);
                Choose("Normal");
                Assert.True(SettingsReflector.AreEqual(Settings, new GameSettings()));

                // Each preset starts unloaded. Choosing it copies its settings into the menu
                // settings and marks only that item as loaded.
                foreach (var preset in new NamedModes.NamedMode[] { new NamedModes.TripleColor(), new NamedModes.FourSquare(), new NamedModes.Easy(), new NamedModes.Alleytris() })
                {
                    Assert.EndsWith("[Not Loaded]", Item(preset.Name).DisplayValue);
                    Choose(preset.Name);
                    Assert.True(SettingsReflector.AreEqual(Settings, preset.Settings));
                    Assert.Equal(preset.Name + " [Loaded]", Item(preset.Name).DisplayValue);
                }

                Assert.Equal("Save to custom [Not Saved]", Item("Save to custom").DisplayValue);
                // Saving runs after the last preset in the loop, so the width of 4 read back from
                // Custom.flex comes from that preset's settings.
                Choose("Save to custom");
                Assert.Equal("Save to custom [Saved]", Item("Save to custom").DisplayValue);
                using (Stream file = File.OpenRead(Path.Combine(fixture.StorageFolder, "Custom.flex")))
                {
                    Assert.Equal(4, ((GameSettings)new XmlSerializer(typeof(GameSettings)).Deserialize(file)).BoardWidth);
                }
                // Normal is loaded first, so loading Custom afterwards has to change the width
                // back to 4 for the assertion to pass.
                Choose("Normal");
                Choose("Custom");
                Assert.Equal(4, Settings.BoardWidth);
                Assert.Equal("Custom [Loaded]", Item("Custom").DisplayValue);

                // The file is written with the same XmlSerializer type the game reads, and its
                // name without the extension becomes the item's label.
                var mine = new GameSettings { BoardWidth = 7, Complete = CompleteStyle.Squares };
                using (Stream file = File.Create(Path.Combine(fixture.StorageFolder, "Mine.flex")))
                {
                    new XmlSerializer(typeof(GameSettings)).Serialize(file, mine);
                }
                // Reopens the options screen so the file written just above appears as an item.
                OnMenu();
                Choose("Options");
                Assert.Equal("Mine [Not Loaded]", Item("Mine").DisplayValue);
                Choose("Mine");
                Assert.Equal(7, Settings.BoardWidth);
                Assert.Equal(CompleteStyle.Squares, Settings.Complete);
            });
        }

        [Fact]
        public void AnOptionChangeMeetsThePurchasePromptUnlessBought()
        {
            Run(() =>
            {
                OnMenu();
                Choose("Options");
                var console = new StringWriter();
                TextWriter original = Console.Out;
                // Output is redirected only around the one choice and is restored in finally, so a
                // failing choice cannot leave Console.Out pointing at the local writer.
                Console.SetOut(console);
                try
                {
                    Choose("Board Width");
                }
                finally
                {
                    Console.SetOut(original);
                }
                Assert.Contains("Purchase now?", console.ToString());
                // In trial mode the prompt appears and the width keeps its default of 10.
                Assert.Equal(10, Settings.BoardWidth);

                // IsTrialMode is a static property, so it is set through reflection with a null
                // target. The finally below sets it back to true.
                typeof(Guide).GetProperty("IsTrialMode").SetValue(null, false);
                try
                {
                    Choose("Board Width");
                    Assert.Equal(11, Settings.BoardWidth);
                    // Holding left Shift steps down: two presses from 11 give 9, and the item
                    // shows the new value in brackets.
                    Choose("Board Width", Keys.LeftShift);
                    Choose("Board Width", Keys.LeftShift);
                    Assert.Equal(9, Settings.BoardWidth);
                    Assert.Equal("Board Width [9]", Item("Board Width").DisplayValue);
                    // Stepping up from 100 wraps around to 1 rather than going past the top.
                    Settings.BoardWidth = 100;
                    Choose("Board Width");
                    Assert.Equal(1, Settings.BoardWidth);

                    // Fall Style cycles through its values: the first choice gives Remove Whole
                    // Line and the second returns to Pieces Fall.
                    Choose("Fall Style");
                    Assert.Equal(FallStyle.RemoveWholeLine, Settings.Fall);
                    Assert.Equal("Fall Style [Remove Whole Line]", Item("Fall Style").DisplayValue);
                    Choose("Fall Style");
                    Assert.Equal(FallStyle.PiecesFall, Settings.Fall);
                    // One step of the delay setting from its default gives 275 milliseconds.
                    Choose("Piece Fall Delay");
                    Assert.Equal(TimeSpan.FromMilliseconds(275), Settings.BaseDropSpeed);
                    Choose("Show Pieces");
                    Assert.False(Settings.ShowPieces);
                }
                finally
                {
                    typeof(Guide).GetProperty("IsTrialMode").SetValue(null, true);
                }
            });
        }
    }
}
