/*
 * Creates one settings object per call and gives it to every manager and hook singleton. Only then
 * does loading fill it and do prototype capacities, storage capacities and auto-fill states get
 * applied from it. After that it ties the mod's saving to the game's save event, installs the
 * Harmony patches, and registers the generated inspector type for Storage. The singletons must
 * hold the config before loading, otherwise the applied values would not be the ones loaded.
 */
using System.IO;
using System.Linq;
using EVVANOR.StorageMOD.Core;
using EVVANOR.StorageMOD.SaveSystem;
using HarmonyLib;
using Mafi;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;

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
            // A fresh object on each call, so a second game in the same process does not keep the
            // previous game's settings, and the singletons are repointed to it.
            var config = new EVVANORStorageConfig();
            var entities = context.EntitiesManager;

            EVVANORAutoFillManager.Instance.EVVANORInit(entities, config);
            EVVANORCapacityManager.Instance.EVVANORInit(entities, config);
            EVVANORIsProductSupportedHook.Instance.EVVANORInit(config);
            EVVANORIsTruckProductSupportedHook.Instance.EVVANORInit(entities, config);
            EVVANORStorageTransferHook.Instance.EVVANORInit(entities);

            // Passes the folder of this mod's own assembly, together with the game's name and
            // saves folder.
            EVVANORSaveLoadManager.Initialize(
                Path.GetDirectoryName(typeof(EVVANORStorageMod).Assembly.Location),
                context.SaveManager.GameName,
                config,
                context.SaveManager.SavesFolder);
            EVVANORSaveLoadManager.LoadAndApplyAll();

            // Copied first, because EVVANORChangeProtoCap writes into ProtoCapacities.
            foreach (var kvp in config.ProtoCapacities.ToList())
            {
                // Ids that are missing from this ProtosDb, or that do not belong to a
                // StorageProto, are skipped.
                if (context.ProtosDb.TryGetProto(new Proto.ID(kvp.Key), out StorageProto proto))
                {
                    EVVANORCapacityManager.Instance.EVVANORChangeProtoCap(proto, kvp.Value);
                }
            }
            // Runs after the prototype capacities are set, so any per-storage override is applied
            // on top of them.
            EVVANORCapacityManager.Instance.EVVANORApplySavedCaps();
            EVVANORAutoFillManager.Instance.EVVANORApplySavedAutoFillStates();
            // From now on every GameSaved event calls SaveAll.
            context.SaveManager.GameSaved += EVVANORSaveLoadManager.SaveAll;

            if (!_evvanorPatched)
            {
                new Harmony("EVVANOR.StorageMOD").PatchAll(typeof(EVVANORStorageMod).Assembly);
                _evvanorPatched = true;
            }

            // Only a type is registered here. The registry creates the instance with the game's
            // services the first time a storage is opened.
            context.Inspectors.SetInspector(typeof(Storage), EVVANORDynamicInspectorBuilder.FGCreateInspectorSubclass());
            Log.Info("[EVVANOR] StorageMOD started");
        }
    }
}
