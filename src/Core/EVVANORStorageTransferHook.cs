using Mafi;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities;

namespace EVVANOR.StorageMOD.Core
{
    /// <summary>
    /// Sets the transfer limit of every storage that the entities manager holds.
    /// </summary>
    public sealed class EVVANORStorageTransferHook
    {
        private static readonly System.Lazy<EVVANORStorageTransferHook> _evvanorInstance =
            new System.Lazy<EVVANORStorageTransferHook>(() => new EVVANORStorageTransferHook());

        private IEntitiesManager _evvanorEntityManager;

        public static EVVANORStorageTransferHook Instance => _evvanorInstance.Value;

        public void EVVANORInit(IEntitiesManager entityManager)
        {
            _evvanorEntityManager = entityManager;
        }

        /// <summary>
        /// Returns false, and changes nothing, until EVVANORInit has run.
        /// </summary>
        public bool SetTransferLimit(int limit)
        {
            if (_evvanorEntityManager == null)
            {
                Log.Warning("[EVVANOR] Storage transfer hook not initialized");
                return false;
            }

            foreach (var storage in _evvanorEntityManager.GetAllEntitiesOfType<StorageBase>())
            {
                storage.TransferLimit = new Quantity(limit);
            }
            return true;
        }
    }
}
