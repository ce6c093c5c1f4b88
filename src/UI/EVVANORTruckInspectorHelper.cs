/*
 * Turns the trucks' allow-all toggle into the hook's call that enables or disables allow-all for
 * every truck.
 */
using EVVANOR.StorageMOD.Core;

namespace EVVANOR.StorageMOD.UI
{
    public static class EVVANORTruckInspectorHelper
    {
        public static void EVVANOROnAllowAllTrucksChanged(bool enabled)
        {
            if (enabled)
                EVVANORIsTruckProductSupportedHook.Instance.EVVANOREnableAllowAllForAll();
            else
                EVVANORIsTruckProductSupportedHook.Instance.EVVANORDisableAllowAllForAll();
        }
    }
}
