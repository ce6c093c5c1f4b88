/*
 * Drives the storage mod through an example game with text commands (open, toggle, click, slide,
 * type, assign, carry) and checks both the rendered inspector text and the live state of storages,
 * the capacity manager and the port. Each test builds a fresh game, so every test starts from
 * defaults. Within a test the commands run in order and each assertion reads the state left by the
 * commands before it.
 */
using System;
using System.IO;
using EVVANOR.StorageMOD.Core;
using EVVANOR.StorageMOD.Example;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Ports.Io;
using Xunit;

// The mod's singletons, the save manager and IoPort are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVVANOR.StorageMOD.Tests
{
    /// <summary>
    /// Each test starts the mod in the example's world and works the inspector as a player would.
    /// Places: 2.0 slider, 3.0 capacity field, 3.1 Confirm, 3.2 Allow All, 3.3 Allow All Trucks,
    /// 3.4 Restore, 3.5 Set as Default, 7.0 throughput field, top.0 Keep Full, top.1 Keep Empty,
    /// top.2 Clear.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The saves folder under the temp path and the game name are both new GUIDs, so no earlier
        /// save matches and the game loads no settings. canCheat is passed through; the cheat test
        /// shows that it removes the top-left buttons.
        /// </summary>
        internal static ExampleGame NewGame(bool canCheat = false)
        {
            return new ExampleGame(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), Guid.NewGuid().ToString(), canCheat);
        }

        [Fact]
        public void StartBuildsTheInspectorForStoragesAndEachStartHasItsOwnSettings()
        {
            var first = NewGame();
            first.Run("open 10");
            first.Run("toggle 3.3");
            Assert.Equal("yes", first.Run("carry 20 Water"));

            // Allow All Trucks was turned on in the first game, but the second game must not
            // inherit it, so truck 20 is refused Water there.
            var second = NewGame();
            Assert.Contains("label \"EVVANOR Storage Master\"", second.Run("open 10"));
            Assert.Equal("no", second.Run("carry 20 Water"));
        }

        [Fact]
        public void InspectorShowsTheStorageAndRefreshesForAnother()
        {
            var game = NewGame();
            var shown = game.Run("open 10");
            // Storage 10's prototype capacity is 1000, so Current, Default, the slider minimum and
            // the field all read 1000, and the slider's upper end is 100,000,000.
            Assert.Contains("row 1: 0: label \"Current: 1,000\" | 1: label \"Default: 1,000\"", shown);
            Assert.Contains("row 2: 0: slider 1000 [1000..100000000]", shown);
            Assert.Contains("row 3: 0: field \"1000\"", shown);
            Assert.Contains("2: toggle \"Allow All\" off | 3: toggle \"Allow All Trucks\" off", shown);
            // The expected text is built from the live static port value rather than a fixed
            // number, because the throughput test can leave that value at 7200.
            Assert.Contains("row 6: 0: label \"Max Transfer/Tick: " + IoPort.MAX_TRANSFER_PER_TICK.Value + "\"", shown);
            Assert.Contains("top: 0: icon \"Keep Full\" | 1: icon \"Keep Empty\" | 2: icon \"Clear Storage\"", shown);

            // Keep Full and Allow All are set on storage 10 before storage 12 is opened. Storage
            // 12 must then show its own 800 capacity, Allow All off and no selected Keep Full
            // icon, which proves the inspector reloads for each storage.
            game.Run("click top.0");
            game.Run("toggle 3.2");
            shown = game.Run("open 12");
            Assert.Contains("row 1: 0: label \"Current: 800\" | 1: label \"Default: 800\"", shown);
            Assert.Contains("row 2: 0: slider 800 [800..100000000]", shown);
            Assert.Contains("row 3: 0: field \"800\"", shown);
            Assert.Contains("toggle \"Allow All\" off", shown);
            Assert.Contains("top: 0: icon \"Keep Full\" | 1", shown);
        }

        [Fact]
        public void CapacityIsSetByConfirmOrEditEndAndTheOverrideIsDroppedAtTheDefault()
        {
            var game = NewGame();
            game.Run("open 10");
            // Sliding only updates the field. The storage keeps 1000 until Confirm is clicked.
            Assert.Contains("field \"5000\"", game.Run("slide 2.0 5000"));
            Assert.Equal(1000, game.Storage(10).Capacity.Value);

            game.Run("click 3.1");
            Assert.Equal(5000, game.Storage(10).Capacity.Value);
            Assert.Equal(5000, EVVANORCapacityManager.Instance.EVVANORGetEntityCap(10));

            // Typing acts at once, on edit end. Typing exactly the default, 1000, removes the
            // override, so the manager reports -1 for entity 10.
            Assert.Contains("label \"Current: 1,000\"", game.Run("type 3.0 1000"));
            Assert.Equal(-1, EVVANORCapacityManager.Instance.EVVANORGetEntityCap(10));
        }

        [Fact]
        public void CapacityFieldClampsAndIgnoresTextThatIsNoNumber()
        {
            var game = NewGame();
            game.Run("open 10");
            // A value below the 1000 minimum snaps the field back to 1000 and leaves the capacity
            // unchanged. A value above the maximum is clamped to 100,000,000 and applied.
            Assert.Contains("field \"1000\"", game.Run("type 3.0 50"));
            Assert.Equal(1000, game.Storage(10).Capacity.Value);
            Assert.Contains("field \"100000000\"", game.Run("type 3.0 250000000"));
            Assert.Equal(100000000, game.Storage(10).Capacity.Value);

            // Text that is not a number and empty text change nothing, so the next Confirm keeps
            // the last applied 100,000,000.
            game.Run("type 3.0 abc");
            game.Run("type 3.0");
            game.Run("click 3.1");
            Assert.Equal(100000000, game.Storage(10).Capacity.Value);
        }

        [Fact]
        public void RestoreReturnsToThePrototypeCapacity()
        {
            var game = NewGame();
            game.Run("open 10");
            game.Run("type 3.0 5000");
            // Restore puts the prototype's 1000 back into both the field and the storage and
            // removes the override.
            Assert.Contains("field \"1000\"", game.Run("click 3.4"));
            Assert.Equal(1000, game.Storage(10).Capacity.Value);
            Assert.Equal(-1, EVVANORCapacityManager.Instance.EVVANORGetEntityCap(10));
        }

        [Fact]
        public void SetAsDefaultMovesThePrototypeAndStoragesWithoutOverride()
        {
            var game = NewGame();
            game.Run("open 11");
            // Storage 11 gets a 7000 override first. When Set as Default is then used with 3000 on
            // storage 10, the prototype becomes 3000 and storage 10 loses its override because it
            // now equals the default. Storage 11 keeps its 7000, and storage 12, whose default is
            // 800, is untouched.
            game.Run("type 3.0 7000");
            game.Run("open 10");
            game.Run("type 3.0 3000");
            var shown = game.Run("click 3.5");

            Assert.Contains("label \"Default: 3,000\"", shown);
            Assert.Contains("slider 3000 [3000..100000000]", shown);
            Assert.Equal(3000, game.Storage(10).Prototype.Capacity.Value);
            Assert.Equal(3000, game.Storage(10).Capacity.Value);
            Assert.Equal(7000, game.Storage(11).Capacity.Value);
            Assert.Equal(800, game.Storage(12).Capacity.Value);
            Assert.Equal(-1, EVVANORCapacityManager.Instance.EVVANORGetEntityCap(10));
        }

        [Fact]
        public void AllowAllLetsOneStorageAcceptEveryProduct()
        {
            var game = NewGame();
            game.Run("open 11");
            // Allow All is per storage. It lets 11 take Water while 13 still refuses, and turning
            // it off makes 11 refuse Steel.
            Assert.Equal("refused", game.Run("assign 11 Water"));
            game.Run("toggle 3.2");
            Assert.Equal("assigned", game.Run("assign 11 Water"));
            Assert.Equal("refused", game.Run("assign 13 Water"));
            game.Run("toggle 3.2");
            Assert.Equal("refused", game.Run("assign 11 Steel"));
        }

        [Fact]
        public void AllowAllTrucksLetsEveryTruckCarryEveryProduct()
        {
            var game = NewGame();
            game.Run("open 10");
            Assert.Equal("no", game.Run("carry 20 Water"));
            // Allow All Trucks is global. Once it is toggled on from storage 10, trucks 20 and 21
            // both carry any product, the toggle reads on when storage 12 is opened, and switching
            // it off from 12 turns it off for every truck.
            game.Run("toggle 3.3");
            Assert.Equal("yes", game.Run("carry 20 Water"));
            Assert.Equal("yes", game.Run("carry 21 Coal"));
            Assert.Contains("toggle \"Allow All Trucks\" on", game.Run("open 12"));
            game.Run("toggle 3.3");
            Assert.Equal("no", game.Run("carry 20 Water"));
        }

        [Fact]
        public void KeepFullKeepEmptyAndClearSetTheCheatModeAndFillOrEmptyOnce()
        {
            var game = NewGame();
            var storage = game.Storage(10);
            game.Run("open 10");
            // Selecting Keep Full fills storage 10 to its 1000 capacity at once, and selecting
            // Keep Empty empties it.
            Assert.Contains("top: 0: icon \"Keep Full\" selected | 1: icon \"Keep Empty\" |", game.Run("click top.0"));
            Assert.Equal(Storage.StorageCheatMode.KeepFull, storage.CheatMode);
            Assert.Equal(1000, storage.StoredQuantity.Value);

            Assert.Contains("top: 0: icon \"Keep Full\" | 1: icon \"Keep Empty\" selected", game.Run("click top.1"));
            Assert.Equal(Storage.StorageCheatMode.KeepEmpty, storage.CheatMode);
            Assert.Equal(0, storage.StoredQuantity.Value);

            // Clicking the selected mode again returns the storage to Manual and leaves no icon
            // selected.
            Assert.Contains("top: 0: icon \"Keep Full\" | 1: icon \"Keep Empty\" |", game.Run("click top.1"));
            Assert.Equal(Storage.StorageCheatMode.Manual, storage.CheatMode);

            game.Run("click top.0");
            // Clear empties the storage once but leaves Keep Full set, so the quantity is 0 while
            // the mode is still KeepFull.
            game.Run("click top.2");
            Assert.Equal(0, storage.StoredQuantity.Value);
            Assert.Equal(Storage.StorageCheatMode.KeepFull, storage.CheatMode);
        }

        [Fact]
        public void WithCheatsAvailableThereAreNoTopLeftButtons()
        {
            var game = NewGame(canCheat: true);
            // With cheats available the top row is empty, and clicking a top place reports that it
            // cannot run.
            Assert.Contains("top: " + Environment.NewLine, game.Run("open 10"));
            Assert.StartsWith("cannot run", game.Run("click top.0"));
        }

        [Fact]
        public void ThroughputIsClampedAndSetsThePortAndTheStorages()
        {
            var game = NewGame();
            game.Run("open 10");
            // Typing 500 sets the static port limit and the transfer limit of every storage, as
            // storage 13 shows even though storage 10 is the one open.
            Assert.Contains("label \"Max Transfer/Tick: 500\"", game.Run("type 7.0 500"));
            Assert.Equal(500, IoPort.MAX_TRANSFER_PER_TICK.Value);
            Assert.Equal(500, game.Storage(13).TransferLimit.Value);

            // Throughput is clamped to the range 3..7200: typing 1 gives 3 and typing 99999 gives
            // 7200. The 7200 stays in the static port value after the test ends.
            Assert.Contains("field \"3\"", game.Run("type 7.0 1"));
            Assert.Equal(3, game.Storage(10).TransferLimit.Value);
            Assert.Contains("label \"Max Transfer/Tick: 7200\"", game.Run("type 7.0 99999"));
            Assert.Equal(7200, IoPort.MAX_TRANSFER_PER_TICK.Value);
        }
    }
}
