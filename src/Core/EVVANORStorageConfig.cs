using System.Collections.Generic;
using Mafi.Core.Entities.Static;

namespace EVVANOR.StorageMOD.Core
{
    /// <summary>
    /// The mod's settings for one game. The managers and hooks share one instance, and
    /// EVVANORSaveLoadManager saves and loads it.
    /// </summary>
    public sealed class EVVANORStorageConfig
    {
        /// <summary>
        /// Capacity overrides, keyed by the storage's entity id in decimal.
        /// </summary>
        public Dictionary<StaticEntityProto.ID, int> StorageCapacities { get; set; } = new Dictionary<StaticEntityProto.ID, int>();

        /// <summary>
        /// Prototype capacities set with Set as Default, keyed by prototype id.
        /// </summary>
        public Dictionary<string, int> ProtoCapacities { get; set; } = new Dictionary<string, int>();

        public Dictionary<int, EVVANORAutoFillMode> AutoFillStates { get; set; } = new Dictionary<int, EVVANORAutoFillMode>();

        /// <summary>
        /// Entity ids of the storages that accept every product.
        /// </summary>
        public List<int> AllowAllStorages { get; set; } = new List<int>();

        /// <summary>
        /// Entity ids of the trucks that Allow All Trucks switched on. Not empty while it is on.
        /// </summary>
        public List<int> AllowAllTrucks { get; set; } = new List<int>();
    }
}
