/*
 * Overrides storage capacities in two ways: per building, through a non-public game method, and
 * per prototype, by writing the prototype's Capacity field. Each override is recorded in the
 * shared config so it can be replayed. Requested values are clamped to 1..100,000,000 before use.
 * Per-building overrides are keyed by the entity id written as decimal text, and an override equal
 * to the prototype default is removed instead of stored. EVVANORInit must run before any method
 * that touches the config, and EVVANORApplySavedCaps re-applies saved building overrides and drops
 * those whose building is gone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mafi;
using Mafi.Core;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Prototypes;

namespace EVVANOR.StorageMOD.Core
{
    public sealed class EVVANORCapacityManager
    {
        /// <summary>
        /// These bounds clamp every requested capacity, and both change methods apply them before
        /// doing anything else.
        /// </summary>
        public const int EVVANOR_MAX_CAP = 100000000;
        public const int EVVANOR_MIN_CAP = 1;

        private static readonly System.Lazy<EVVANORCapacityManager> _evvanorInstance =
            new System.Lazy<EVVANORCapacityManager>(() => new EVVANORCapacityManager());

        private IEntitiesManager _evvanorEntityManager;
        private EVVANORStorageConfig _evvanorConfig;

        /// <summary>
        /// Looked up once by exact signature. If it is null, EVVANORChangeEntityCap refuses and returns
        /// false.
        /// </summary>
        private static readonly MethodInfo _evvanorForceCapMethod = typeof(StorageBase).GetMethod(
            "ForceNewCapacityTo",
            BindingFlags.Instance | BindingFlags.NonPublic,
            null,
            new Type[] { typeof(Quantity) },
            null);

        public static EVVANORCapacityManager Instance => _evvanorInstance.Value;

        public EVVANORCapacityManager()
        {

        }

        public void EVVANORInit(IEntitiesManager entityManager, EVVANORStorageConfig config)
        {
            _evvanorEntityManager = entityManager;
            _evvanorConfig = config;
        }

        /// <summary>
        /// Clamps first, so 0 or a negative value becomes 1 and 250,000,000 becomes 100,000,000.
        /// The capacity is forced on the building before the config is touched, so a call that
        /// throws leaves the config unchanged and returns false.
        /// </summary>
        public bool EVVANORChangeEntityCap(Storage storage, int newCap)
        {
            newCap = Math.Max(EVVANOR_MIN_CAP, Math.Min(EVVANOR_MAX_CAP, newCap));

            if (_evvanorForceCapMethod == null)
            {
                Log.Error("[EVVANOR] 未找到强制容量方法");
                return false;
            }

            try
            {
                _evvanorForceCapMethod.Invoke(storage, new object[] { new Quantity(newCap) });

                // The entity's numeric id is stored in decimal as a StaticEntityProto.ID.
                // EVVANORApplySavedCaps uses int.Parse and EVVANORGetEntityCap uses ToString, so
                // both depend on that format.
                var entityId = new StaticEntityProto.ID(storage.Id.Value.ToString());
                int defaultCap = storage.Prototype.Capacity.Value;

                // For example, a storage whose prototype capacity is 1000, set back to 1000, loses
                // its entry, so only real overrides are saved.
                if (newCap == defaultCap)
                {
                    _evvanorConfig.StorageCapacities.Remove(entityId);
                }
                else
                {
                    _evvanorConfig.StorageCapacities[entityId] = newCap;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 修改容量失败: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the public Capacity field on the prototype object and records the value under the
        /// prototype id's text. Unlike EVVANORChangeEntityCap, this method saves the value even
        /// when it equals the default.
        /// </summary>
        public bool EVVANORChangeProtoCap(StorageProto proto, int newCap)
        {
            newCap = Math.Max(EVVANOR_MIN_CAP, Math.Min(EVVANOR_MAX_CAP, newCap));

            try
            {
                var capacityField = typeof(StorageBaseProto).GetField("Capacity",
                    BindingFlags.Instance | BindingFlags.Public);
                if (capacityField != null)
                {
                    capacityField.SetValue(proto, new Quantity(newCap));
                    _evvanorConfig.ProtoCapacities[proto.Id.Value] = newCap;
                    return true;
                }

                Log.Error("[EVVANOR] 无法找到 Capacity 字段");
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 修改原型容量失败: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Returns early when there is nothing to apply. Ids with no matching Storage are collected
        /// and removed only after the loop, because removing from a Dictionary while enumerating it
        /// throws. A failed capacity call only logs a warning and keeps its entry.
        /// </summary>
        public void EVVANORApplySavedCaps()
        {
            if (_evvanorConfig.StorageCapacities.Count == 0)
            {
                return;
            }

            var missingEntityIds = new List<StaticEntityProto.ID>();

            foreach (var kvp in _evvanorConfig.StorageCapacities)
            {
                if (_evvanorEntityManager.TryGetEntity<Storage>(
                    new EntityId(int.Parse(kvp.Key.Value)),
                    out var storage))
                {
                    try
                    {
                        _evvanorForceCapMethod.Invoke(storage, new object[] { new Quantity(kvp.Value) });
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("[EVVANOR] 应用容量覆盖失败: " + ex);
                    }
                }
                else
                {
                    missingEntityIds.Add(kvp.Key);
                }
            }

            foreach (var id in missingEntityIds)
            {
                _evvanorConfig.StorageCapacities.Remove(id);
            }
        }

        /// <summary>
        /// Returns -1 when no override is saved. A caller can tell this apart from a real override,
        /// because saved capacities are clamped to at least 1.
        /// </summary>
        public int EVVANORGetEntityCap(int entityId)
        {
            if (_evvanorConfig.StorageCapacities.TryGetValue(new StaticEntityProto.ID(entityId.ToString()), out int cap))
            {
                return cap;
            }
            return -1;
        }
    }
}
