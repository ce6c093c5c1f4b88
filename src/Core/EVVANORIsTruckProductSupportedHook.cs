/*
 * Works as one global switch rather than per truck. Enabling fills the shared config's list with
 * the ids of the trucks that exist at that moment, and disabling empties it. The postfix looks
 * only at whether the list holds anything. EVVANORInit must run first to supply both the entities
 * manager and the config.
 */
using System.Linq;
using HarmonyLib;
using Mafi.Core.Entities;
using Mafi.Core.Vehicles;

namespace EVVANOR.StorageMOD.Core
{
    /// <summary>
    /// Harmony postfix on Truck.IsProductSupported. While Allow All Trucks is on, every truck may
    /// carry every product. The flag is on while the config's AllowAllTrucks holds any truck id.
    /// </summary>
    [HarmonyPatch(typeof(Truck), nameof(Truck.IsProductSupported))]
    public sealed class EVVANORIsTruckProductSupportedHook
    {
        private static readonly System.Lazy<EVVANORIsTruckProductSupportedHook> _evvanorInstance =
            new System.Lazy<EVVANORIsTruckProductSupportedHook>(() => new EVVANORIsTruckProductSupportedHook());

        private IEntitiesManager _evvanorEntityManager;
        private EVVANORStorageConfig _evvanorConfig;

        public static EVVANORIsTruckProductSupportedHook Instance => _evvanorInstance.Value;

        public void EVVANORInit(IEntitiesManager entityManager, EVVANORStorageConfig config)
        {
            _evvanorEntityManager = entityManager;
            _evvanorConfig = config;
        }

        public bool EVVANORIsGlobalAllowAllEnabled()
        {
            return _evvanorConfig.AllowAllTrucks.Count > 0;
        }

        public void EVVANOREnableAllowAllForAll()
        {
            _evvanorConfig.AllowAllTrucks.Clear();
            // Clearing first keeps ids unique when enabling is repeated. With no trucks in the
            // world the list stays empty, so the switch stays off.
            _evvanorConfig.AllowAllTrucks.AddRange(
                _evvanorEntityManager.GetAllEntitiesOfType<Truck>().Select(truck => truck.Id.Value));
        }

        public void EVVANORDisableAllowAllForAll()
        {
            _evvanorConfig.AllowAllTrucks.Clear();
        }

        /// <summary>
        /// Takes neither the truck nor the product, so the answer is the same for every truck,
        /// including trucks created after enabling.
        /// </summary>
        private static void Postfix(ref bool __result)
        {
            if (Instance.EVVANORIsGlobalAllowAllEnabled())
            {
                __result = true;
            }
        }
    }
}
