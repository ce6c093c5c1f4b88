// Stand-in for the game's storages, ports, trucks and train stations, which are not here: the
// members that the mod calls or finds by reflection, plus what the host needs to build a world.
using System;
using System.Runtime.CompilerServices;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Ports.Io;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;

namespace Mafi.Core.Buildings.Storages
{
    public abstract class StorageBaseProto : StaticEntityProto
    {
        public Quantity Capacity;

        protected StorageBaseProto(string id, Quantity capacity) : base(id)
        {
            Capacity = capacity;
        }
    }

    public sealed class StorageProto : StorageBaseProto
    {
        public StorageProto(string id, Quantity capacity, string productType) : base(id, capacity)
        {
            ProductType = productType;
        }

        public string ProductType { get; }
    }

    /// <summary>
    /// Holds one product up to the storage's capacity. HasValue is true once a product is assigned.
    /// </summary>
    public sealed class StorageBuffer
    {
        private readonly Func<Quantity> _capacity;

        public bool HasValue;

        public StorageBuffer(Func<Quantity> capacity)
        {
            _capacity = capacity;
        }

        public ProductProto Product { get; private set; }
        public Quantity Quantity { get; private set; }

        public void Assign(ProductProto product)
        {
            Product = product;
            HasValue = true;
            Quantity = default;
        }

        public Quantity StoreAsMuchAsReturnStored(Quantity quantity)
        {
            int stored = Math.Max(0, Math.Min(quantity.Value, _capacity().Value - Quantity.Value));
            Quantity = new Quantity(Quantity.Value + stored);
            return new Quantity(stored);
        }

        public void Clear()
        {
            Quantity = default;
        }
    }

    /// <summary>
    /// The capacity follows the prototype's field until ForceNewCapacityTo gives the storage its own.
    /// </summary>
    public abstract class StorageBase : LayoutEntity
    {
        private readonly StorageBaseProto _proto;
        private Quantity? _ownCapacity;

        protected StorageBase(EntityId id, StorageBaseProto proto) : base(id)
        {
            _proto = proto;
            Buffer = new StorageBuffer(() => Capacity);
        }

        public Quantity Capacity => _ownCapacity ?? _proto.Capacity;
        public Quantity TransferLimit { get; set; } = IoPort.MAX_TRANSFER_PER_TICK;
        public ProductProto StoredProduct => Buffer.Product;
        public Quantity StoredQuantity => Buffer.Quantity;

        protected StorageBuffer Buffer { get; }

        protected void ForceNewCapacityTo(Quantity newCapacity)
        {
            _ownCapacity = newCapacity;
        }
    }

    public class Storage : StorageBase
    {
        public enum StorageCheatMode
        {
            None,
            Manual,
            KeepFull,
            KeepEmpty,
        }

        public Storage(EntityId id, StorageProto proto) : base(id, proto)
        {
            Prototype = proto;
        }

        public StorageProto Prototype { get; }
        public StorageCheatMode CheatMode { get; private set; }

        /// <summary>
        /// Decided by the prototype's product type. Mods may patch it, so it is never inlined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsProductSupported(ProductProto product) => product.ProductType == Prototype.ProductType;

        /// <summary>
        /// Assigns a product that the storage supports. A new product starts empty.
        /// </summary>
        public bool AssignProduct(ProductProto product)
        {
            if (!IsProductSupported(product))
            {
                return false;
            }
            if (Buffer.Product != product)
            {
                Buffer.Assign(product);
            }
            return true;
        }

        public void Cheat_SetCheatMode(StorageCheatMode mode)
        {
            CheatMode = mode;
        }

        public void Cheat_ForceClear()
        {
            Buffer.Clear();
        }
    }
}

namespace Mafi.Core.Ports.Io
{
    public sealed class IoPort
    {
        public static Quantity MAX_TRANSFER_PER_TICK = new Quantity(3);
    }
}

namespace Mafi.Core.Vehicles
{
    public sealed class TruckProto : Proto
    {
        public TruckProto(string id, string productType) : base(id)
        {
            ProductType = productType;
        }

        public string ProductType { get; }
    }

    public sealed class Truck : Entity
    {
        public Truck(EntityId id, TruckProto proto) : base(id)
        {
            Prototype = proto;
        }

        public TruckProto Prototype { get; }

        /// <summary>
        /// Decided by the prototype's product type. Mods may patch it, so it is never inlined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsProductSupported(ProductProto product) => product.ProductType == Prototype.ProductType;
    }

    public sealed class VehicleBuffersRegistry
    {
    }

    public sealed class TruckJobsFilterManager
    {
    }
}

namespace Mafi.Core.Trains
{
    public sealed class TrainStationManager
    {
    }
}
