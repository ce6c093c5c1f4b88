using System;
using Mafi;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Serialization;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace EVVANOR.StorageMOD.Core
{
    public static class EVVANORDynamicInspectorBuilder
    {
        /// <summary>
        /// Always returns null, so a caller has to handle a null type.
        /// </summary>
        public static Type FGCreateInspectorSubclass()
        {
            return null;
        }
    }
}
