using EVVANOR.StorageMOD.Core;
using HarmonyLib;
using Mafi;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Mods;

namespace EVVANOR.StorageMOD
{
    /// <summary>
    /// The mod's start. The game calls Initialize once its world is there.
    /// </summary>
    public sealed class EVVANORStorageMod : IMod
    {
        /// <summary>
        /// Harmony patches stay for the whole process, so they are installed only once.
        /// </summary>
        private static bool _evvanorPatched;

        public void Initialize(ModContext context)
        {
            var config = new EVVANORStorageConfig();
            var entities = context.EntitiesManager;

            EVVANORAutoFillManager.Instance.EVVANORInit(entities, config);
            EVVANORCapacityManager.Instance.EVVANORInit(entities, config);
            EVVANORIsProductSupportedHook.Instance.EVVANORInit(config);
            EVVANORIsTruckProductSupportedHook.Instance.EVVANORInit(entities, config);
            EVVANORStorageTransferHook.Instance.EVVANORInit(entities);

            if (!_evvanorPatched)
            {
                new Harmony("EVVANOR.StorageMOD").PatchAll(typeof(EVVANORStorageMod).Assembly);
                _evvanorPatched = true;
            }

            context.Inspectors.SetInspector(typeof(Storage), EVVANORDynamicInspectorBuilder.FGCreateInspectorSubclass());
            Log.Info("[EVVANOR] StorageMOD started");
        }
    }
}
