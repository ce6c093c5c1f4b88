/*
 * The answer is only ever raised to true, never lowered. The singleton reads and edits the list of
 * the config that EVVANORInit handed it, so enabling and disabling change the shared settings
 * object in place.
 */
using HarmonyLib;
using Mafi.Core.Buildings.Storages;

namespace EVVANOR.StorageMOD.Core
{
    /// <summary>
    /// Harmony postfix on Storage.IsProductSupported. A storage in the config's AllowAllStorages
    /// accepts every product.
    /// </summary>
    [HarmonyPatch(typeof(Storage), nameof(Storage.IsProductSupported))]
    public sealed class EVVANORIsProductSupportedHook
    {
        private static readonly System.Lazy<EVVANORIsProductSupportedHook> _evvanorInstance =
            new System.Lazy<EVVANORIsProductSupportedHook>(() => new EVVANORIsProductSupportedHook());

        private EVVANORStorageConfig _evvanorConfig;

        public static EVVANORIsProductSupportedHook Instance => _evvanorInstance.Value;

        public void EVVANORInit(EVVANORStorageConfig config)
        {
            // Must run before any check, because each check reads the list from this config.
            _evvanorConfig = config;
        }

        public bool EVVANORIsAllowAllEnabled(int entityId)
        {
            return _evvanorConfig.AllowAllStorages.Contains(entityId);
        }

        public void EVVANOREnableAllowAll(Storage storage)
        {
            // The check keeps each id in the list once. List.Remove deletes only the first match,
            // so that is needed for disabling to clear it fully.
            if (!EVVANORIsAllowAllEnabled(storage.Id.Value))
            {
                _evvanorConfig.AllowAllStorages.Add(storage.Id.Value);
            }
        }

        public void EVVANORDisableAllowAll(Storage storage)
        {
            _evvanorConfig.AllowAllStorages.Remove(storage.Id.Value);
        }

        private static void Postfix(Storage __instance, ref bool __result)
        {
            // A storage not in the list keeps the game's own answer.
            if (Instance.EVVANORIsAllowAllEnabled(__instance.Id.Value))
            {
                __result = true;
            }
        }
    }
}
