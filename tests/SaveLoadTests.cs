/*
 * Checks that a save writes the mod's settings to two JSON copies, one in a saves folder next to
 * the mod assembly and one under the game's saves folder. It also checks that a new example game
 * with the same folder and name reads those settings back, which copy wins, and what happens with
 * unreadable or stale entries. xUnit creates a new class instance for each test, so each test gets
 * its own GUID folder and game name. The shared mod folder therefore never has a file name that
 * clashes between tests.
 */
using System;
using System.IO;
using EVVANOR.StorageMOD.Core;
using EVVANOR.StorageMOD.Example;
using Mafi.Core.Buildings.Storages;
using Xunit;

namespace EVVANOR.StorageMOD.Tests
{
    public class SaveLoadTests
    {
        /// <summary>
        /// The mod writes its copy into this directory, naming the file after the game name.
        /// </summary>
        private static readonly string ModSaves = Path.Combine(
            Path.GetDirectoryName(typeof(EVVANORStorageMod).Assembly.Location), "saves");

        private readonly string _gameSaves = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _gameName = Guid.NewGuid().ToString();

        /// <summary>
        /// Sets each of the five saved kinds: an override of 5000 on 12, a 3000 default set from
        /// storage 11, Allow All on 11, Allow All Trucks, and Keep Full on 10. Because 3000 becomes
        /// the default, storage 11 keeps no override, which is why only storage 12 appears under
        /// storageCapacities.
        /// </summary>
        private ExampleGame SaveFiveSettings()
        {
            var game = new ExampleGame(_gameSaves, _gameName, false);
            game.Run("open 12");
            game.Run("type 3.0 5000");
            game.Run("open 11");
            game.Run("type 3.0 3000");
            game.Run("click 3.5");
            game.Run("toggle 3.2");
            game.Run("toggle 3.3");
            game.Run("open 10");
            game.Run("click top.0");
            game.Run("save");
            return game;
        }

        /// <summary>
        /// Writes both copies directly instead of through a save, so load precedence and unreadable
        /// input can be tested. An empty string gives a copy that cannot be read.
        /// </summary>
        private void WriteSaves(string modCopy, string gameCopy)
        {
            Directory.CreateDirectory(ModSaves);
            File.WriteAllText(Path.Combine(ModSaves, _gameName + ".json"), modCopy);
            Directory.CreateDirectory(Path.Combine(_gameSaves, _gameName));
            File.WriteAllText(Path.Combine(_gameSaves, _gameName, "TorvoDor.json"), gameCopy);
        }

        [Fact]
        public void SaveWritesTheModCopyAndTheGameSavesCopy()
        {
            SaveFiveSettings();
            foreach (var file in new[] { Path.Combine(ModSaves, _gameName + ".json"), Path.Combine(_gameSaves, _gameName, "TorvoDor.json") })
            {
                var json = File.ReadAllText(file);
                // The patterns allow any whitespace, so only the keys and values are pinned. Keep
                // Full on storage 10 is stored as the value 2, and the truck list holds 20 and 21.
                Assert.Matches("\"storageCapacities\": \\{\\s*\"12\": 5000\\s*\\}", json);
                Assert.Matches("\"protoCapacities\": \\{\\s*\"StorageLoose\": 3000\\s*\\}", json);
                Assert.Matches("\"autoFillStates\": \\{\\s*\"10\": 2\\s*\\}", json);
                Assert.Matches("\"allowAllStorages\": \\[\\s*11\\s*\\]", json);
                Assert.Matches("\"allowAllTrucks\": \\[\\s*20,\\s*21\\s*\\]", json);
            }
        }

        [Fact]
        public void LoadBringsEverySavedSettingBackOnAFreshWorld()
        {
            SaveFiveSettings();
            // A new game with the same folder and name loads the saved settings at start, before
            // any command is run.
            var game = new ExampleGame(_gameSaves, _gameName, false);

            Assert.Equal(5000, game.Storage(12).Capacity.Value);
            Assert.Equal(3000, game.Storage(10).Prototype.Capacity.Value);
            Assert.Equal(3000, game.Storage(11).Capacity.Value);
            Assert.Equal("assigned", game.Run("assign 11 Water"));
            Assert.Equal("yes", game.Run("carry 20 Water"));
            Assert.Equal(Storage.StorageCheatMode.KeepFull, game.Storage(10).CheatMode);
            Assert.Contains("icon \"Keep Full\" selected", game.Run("open 10"));
        }

        [Fact]
        public void TheGameSavesCopyWinsUnlessItCannotBeRead()
        {
            // When both copies are readable, the game saves copy's 6000 wins over the mod copy's
            // 4000. When the game copy is empty, the mod copy's 4000 is used.
            WriteSaves("{ \"storageCapacities\": { \"10\": 4000 } }", "{ \"storageCapacities\": { \"10\": 6000 } }");
            Assert.Equal(6000, new ExampleGame(_gameSaves, _gameName, false).Storage(10).Capacity.Value);

            WriteSaves("{ \"storageCapacities\": { \"10\": 4000 } }", "");
            Assert.Equal(4000, new ExampleGame(_gameSaves, _gameName, false).Storage(10).Capacity.Value);
        }

        [Fact]
        public void AnOverrideOfAStorageThatIsGoneIsDropped()
        {
            // Entity 99 is not a storage in the example world, so its override is not kept, while
            // storage 13's 900 is applied. The empty mod copy does not stop the game copy from
            // loading.
            WriteSaves("", "{ \"storageCapacities\": { \"99\": 4000, \"13\": 900 } }");
            var game = new ExampleGame(_gameSaves, _gameName, false);
            Assert.Equal(-1, EVVANORCapacityManager.Instance.EVVANORGetEntityCap(99));
            Assert.Equal(900, game.Storage(13).Capacity.Value);
        }
    }
}
