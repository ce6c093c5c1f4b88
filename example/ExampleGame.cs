// The example host: it does the game's part and no more. It builds a small fixed world, loads the
// mod through its start, and plays the game's UI as text commands.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi;
using Mafi.Core;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities;
using Mafi.Core.Mods;
using Mafi.Core.Ports.Io;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Vehicles;
using Mafi.Serialization;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace EVVANOR.StorageMOD.Example
{
    /// <summary>
    /// Holds one fixed world, the mod loaded into it and the inspector opened last. Run is the only
    /// entry. The click, type, toggle, slide and print commands all act on that inspector, so open
    /// must come first.
    /// </summary>
    public sealed class ExampleGame
    {
        /// <summary>
        /// Program prints this once at start, and Run adds it to the reply for any unknown command
        /// word.
        /// </summary>
        public const string Commands =
            "open <storage id> | print | click <place> | type <place> [text] | toggle <place> | slide <place> <value>"
            + " | assign <storage id> <product> | carry <truck id> <product> | save | quit";

        /// <summary>
        /// The mod gets this same manager in ModContext, so its hooks and managers see exactly
        /// these storages and trucks.
        /// </summary>
        private readonly EntitiesManager _entities = new EntitiesManager();
        private readonly ProductProto[] _products;
        private readonly SaveManager _saveManager;
        private readonly InspectorsRegistry _inspectors;
        /// <summary>
        /// Null until the first successful open. Until then Place throws and Print answers that no
        /// inspector is open.
        /// </summary>
        private BaseStorageInspector<Storage> _inspector;

        /// <summary>
        /// Storages 10 and 11 hold loose products, 12 fluids and 13 units. Truck 20 carries loose
        /// products and 21 fluids. The ids never change, so a second run meets the same world.
        /// </summary>
        public ExampleGame(string gameSavesFolder, string gameName, bool canCheat)
        {
            var protos = new ProtosDb();
            var loose = protos.Add(new StorageProto("StorageLoose", new Quantity(1000), "Loose"));
            var fluid = protos.Add(new StorageProto("StorageFluid", new Quantity(800), "Fluid"));
            var unit = protos.Add(new StorageProto("StorageUnit", new Quantity(500), "Unit"));
            var coal = protos.Add(new ProductProto("Coal", "Loose"));
            var water = protos.Add(new ProductProto("Water", "Fluid"));
            // Only these four products can be named in assign and carry, matched by exact id. Each
            // prototype id is added once, because ProtosDb.Add refuses a repeated id.
            _products = new[] { coal, protos.Add(new ProductProto("IronOre", "Loose")), water, protos.Add(new ProductProto("Steel", "Unit")) };

            // Coal and Water share their storages' product types, so both assignments pass
            // IsProductSupported. They run before the mod is initialized, so storages 11 and 13
            // start with no product.
            _entities.Add(new Storage(new EntityId(10), loose)).AssignProduct(coal);
            _entities.Add(new Storage(new EntityId(11), loose));
            _entities.Add(new Storage(new EntityId(12), fluid)).AssignProduct(water);
            _entities.Add(new Storage(new EntityId(13), unit));
            _entities.Add(new Truck(new EntityId(20), protos.Add(new TruckProto("TruckLoose", "Loose"))));
            _entities.Add(new Truck(new EntityId(21), protos.Add(new TruckProto("TruckFluid", "Fluid"))));

            _saveManager = new SaveManager(gameName, gameSavesFolder);
            // canCheat reaches the inspector through this context's SandboxManager.
            _inspectors = new InspectorsRegistry(new UiContext(canCheat));
            // Comes after the world is built, because Initialize loads the saved settings and
            // applies them to the entities already present. It also subscribes to GameSaved and
            // registers the inspector that open uses.
            new EVVANORStorageMod().Initialize(new ModContext
            {
                EntitiesManager = _entities,
                ProtosDb = protos,
                SaveManager = _saveManager,
                Inspectors = _inspectors,
            });
        }

        /// <summary>
        /// The id goes through Get as text. An unknown id, or the id of a truck, throws
        /// KeyNotFoundException.
        /// </summary>
        public Storage Storage(int id) => Get<Storage>(id.ToString());

        /// <summary>
        /// Runs one command and returns what it prints. A bad command gets a one-line message.
        /// </summary>
        public string Run(string line)
        {
            // Empty entries are dropped, so repeated spaces do not shift word positions. An empty
            // or all-space line gives no words and an empty reply.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null:
                        return "";
                    case "open":
                        // InspectorsRegistry keeps one inspector per inspector type, so opening
                        // another storage shows it in the same inspector object that _inspector
                        // already holds.
                        _inspector = (BaseStorageInspector<Storage>)_inspectors.Open(Get<Storage>(words[1]));
                        return Print();
                    case "print":
                        return Print();
                    case "click":
                        Place<ButtonBase>(words[1]).Click();
                        return Print();
                    case "type":
                        // The words after the place are joined again with single spaces. "type
                        // 2.1" with no text ends the edit with an empty string.
                        Place<TextField>(words[1]).TypeAndEndEdit(string.Join(" ", words.Skip(2)));
                        return Print();
                    case "toggle":
                        Place<Toggle>(words[1]).Flip();
                        return Print();
                    case "slide":
                        // float.Parse follows the current culture. A missing value or a bad number
                        // becomes the one-line error below.
                        Place<Slider>(words[1]).MoveTo(float.Parse(words[2]));
                        return Print();
                    case "assign":
                        // Goes through Storage.AssignProduct, and so through IsProductSupported
                        // and its postfix. "assign 11 Water" is refused unless storage 11 is in
                        // the allow-all list.
                        return Get<Storage>(words[1]).AssignProduct(Product(words[2])) ? "assigned" : "refused";
                    case "carry":
                        // Only asks the truck. For example, "carry 20 Water" gives no while Allow
                        // All Trucks is off and yes while it is on.
                        return Get<Truck>(words[1]).IsProductSupported(Product(words[2])) ? "yes" : "no";
                    case "save":
                        // Raises the save manager's GameSaved event, which the mod subscribed to
                        // in Initialize.
                        _saveManager.Save();
                        return "saved";
                    default:
                        return "unknown command; commands: " + Commands;
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentException
                || ex is FormatException || ex is KeyNotFoundException || ex is InvalidOperationException)
            {
                // Only the listed exception kinds become a message; any other exception leaves
                // Run. For example, "open x" fails in int.Parse with a FormatException, and the
                // reply is cannot run "open x": followed by its message.
                return "cannot run \"" + line + "\": " + ex.Message;
            }
        }

        private T Get<T>(string id) where T : Entity
        {
            // Returns the entity only if the id exists and belongs to a T. int.Parse throws
            // FormatException for text that is not a whole number.
            return _entities.TryGetEntity(new EntityId(int.Parse(id)), out T entity)
                ? entity
                : throw new KeyNotFoundException("no " + typeof(T).Name + " " + id);
        }

        private ProductProto Product(string name)
        {
            // Matches the prototype id exactly and case-sensitively, so Coal is found and coal is
            // not.
            return _products.FirstOrDefault(p => p.Id.Value == name)
                ?? throw new KeyNotFoundException("no product " + name);
        }

        /// <summary>
        /// A place is row.item, such as 3.1, or top.item for the top-left displays.
        /// </summary>
        private T Place<T>(string place) where T : UiComponent
        {
            var inspector = _inspector ?? throw new InvalidOperationException("no inspector is open");
            var parts = place.Split('.');
            // "top" picks the top-left row. Any other first part is a panel row index, and an
            // index out of range gives null.
            var row = parts[0] == "top" ? inspector.TopLeftDisplays : inspector.PanelRows.ElementAtOrDefault(int.Parse(parts[0]));
            // parts[^1] is the last part, so a place without a dot, such as 2, means row 2, item
            // 2. A missing item, or a control of another type such as a label for click, throws
            // KeyNotFoundException.
            return row?.Items.ElementAtOrDefault(int.Parse(parts[^1])) as T
                ?? throw new KeyNotFoundException("no " + typeof(T).Name + " at " + place);
        }

        private string Print()
        {
            if (_inspector == null)
            {
                return "no inspector is open";
            }
            var storage = _inspector.Entity;
            // Rows are numbered from zero in PanelRows order, which matches the row part of a
            // place.
            var rows = _inspector.PanelRows.Select((row, i) => "row " + i + ": " + row);
            // The last line reads the storage straight from the entity, so it shows what the mod's
            // controls changed. It also shows the static per-tick port limit beside the storage's
            // own limit.
            return string.Join(Environment.NewLine, rows.Append("top: " + _inspector.TopLeftDisplays).Append(
                "storage " + storage.Id.Value + ": product " + (storage.StoredProduct?.Id.Value ?? "none")
                + ", quantity " + storage.StoredQuantity.Value + ", capacity " + storage.Capacity.Value
                + ", cheat mode " + storage.CheatMode + ", transfer limit " + storage.TransferLimit.Value
                + "; IoPort max transfer " + IoPort.MAX_TRANSFER_PER_TICK.Value));
        }
    }
}
