/*
 * Holds one storage and its panel callbacks, and refreshes the panel's capacity display from that
 * storage. The current capacity and the prototype default go to the display update, and the
 * current capacity also goes to the value setter.
 */
using Mafi;
using Mafi.Core;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities.Static;
using Mafi.Core.Prototypes;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using EVVANOR.StorageMOD.Core;

namespace EVVANOR.StorageMOD.UI
{
    /// <summary>
    /// Holds one storage and the callbacks for its panel. EVVANORInitialize must run first, or
    /// EVVANORRefresh does nothing.
    /// </summary>
    public sealed class EVVANORStorageUIComponents
    {
        /// <summary>
        /// Set only by EVVANORInitialize. This is the storage whose capacities EVVANORRefresh
        /// reads.
        /// </summary>
        private Storage _evvanorStorage;
        private System.Action<int> _evvanorOnCapacityChanged;
        private System.Action<bool> _evvanorOnAllowAllChanged;
        private System.Action _evvanorOnReset;
        private System.Action _evvanorOnConfirm;
        private System.Action _evvanorOnSetDefault;

        public void EVVANORInitialize(
            Storage storage,
            System.Action<int> onCapacityChanged,
            System.Action<bool> onAllowAllChanged,
            System.Action onReset,
            System.Action onConfirm,
            System.Action onSetDefault)
        {
            _evvanorStorage = storage;
            _evvanorOnCapacityChanged = onCapacityChanged;
            _evvanorOnAllowAllChanged = onAllowAllChanged;
            _evvanorOnReset = onReset;
            _evvanorOnConfirm = onConfirm;
            _evvanorOnSetDefault = onSetDefault;
        }

        public void EVVANORBuildPanel(object parentColumn)
        {
        }

        public void EVVANORUpdateCapacityDisplay(int currentCapacity, int defaultCapacity)
        {
        }

        public void EVVANORSetCapacityValue(int value)
        {
        }

        public void EVVANORSetAllowAllValue(bool value)
        {
        }

        /// <summary>
        /// Reads Capacity twice, once for the display next to the prototype default and once for
        /// the value setter, so both show the same current capacity.
        /// </summary>
        public void EVVANORRefresh()
        {
            if (_evvanorStorage != null)
            {
                EVVANORUpdateCapacityDisplay(
                    _evvanorStorage.Capacity.Value,
                    _evvanorStorage.Prototype.Capacity.Value
                );
                EVVANORSetCapacityValue(_evvanorStorage.Capacity.Value);
            }
        }
    }
}
