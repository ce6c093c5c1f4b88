/*
 * Keeps each storage's auto-fill mode in the shared config and pushes that mode onto the game
 * storage through reflection, because the storage members it drives (Cheat_SetCheatMode,
 * Cheat_ForceClear, CheatMode and the nested StorageCheatMode enum) are found by name. The single
 * Lazy instance looks those members up once, in its constructor, and EVVANORInit must then supply
 * the entity manager and config before the mode methods are used. Setting a mode writes the config
 * first and the storage second. EVVANORApplySavedAutoFillStates replays the config onto live
 * storages. Clearing and filling act on the storage directly, and filling goes through its
 * internal buffer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mafi;
using Mafi.Core;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;

namespace EVVANOR.StorageMOD.Core
{
    public sealed class EVVANORAutoFillManager
    {
        /// <summary>
        /// Lazy creates the single instance the first time Instance is read, and the reflection
        /// lookups run at that moment; its default mode lets only one thread build it.
        /// </summary>
        private static readonly System.Lazy<EVVANORAutoFillManager> _evvanorInstance =
            new System.Lazy<EVVANORAutoFillManager>(() => new EVVANORAutoFillManager());

        /// <summary>
        /// Both fields are set only by EVVANORInit and stay null until then. The get and set
        /// methods use the config without a null check.
        /// </summary>
        private IEntitiesManager _evvanorEntityManager;
        private EVVANORStorageConfig _evvanorConfig;

        /// <summary>
        /// Each of these stays null if the game type has no member with that name or if the lookup
        /// threw. Every user checks for null and then does nothing or returns None instead of
        /// failing.
        /// </summary>
        private MethodInfo _cheatSetCheatModeMethod;
        private MethodInfo _cheatForceClearMethod;
        private PropertyInfo _cheatModeProperty;
        private Type _storageCheatModeType;

        public static EVVANORAutoFillManager Instance => _evvanorInstance.Value;

        public EVVANORAutoFillManager()
        {
            InitializeReflection();
        }

        private void InitializeReflection()
        {
            try
            {
                _storageCheatModeType = typeof(Storage).GetNestedType("StorageCheatMode");

                _cheatSetCheatModeMethod = typeof(Storage).GetMethod("Cheat_SetCheatMode",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                _cheatForceClearMethod = typeof(Storage).GetMethod("Cheat_ForceClear",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                _cheatModeProperty = typeof(Storage).GetProperty("CheatMode",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] Failed to initialize reflection: " + ex.Message);
            }
        }

        public void EVVANORInit(IEntitiesManager entityManager, EVVANORStorageConfig config)
        {
            _evvanorEntityManager = entityManager;
            _evvanorConfig = config;
        }

        /// <summary>
        /// Needs EVVANORInit first, because the config is used without a null check. A saved entry
        /// wins. Otherwise the live storage's mode is read. A missing entity, a non-storage entity
        /// or any exception gives None.
        /// </summary>
        public EVVANORAutoFillMode EVVANORGetAutoFillMode(int entityId)
        {
            if (_evvanorConfig.AutoFillStates.TryGetValue(entityId, out var mode))
            {
                return mode;
            }

            if (_evvanorEntityManager != null)
            {
                try
                {
                    // GetEntity returns an option. An id with no entity gives HasValue false, and
                    // the method then falls through to None.
                    var entityOption = _evvanorEntityManager.GetEntity(new EntityId(entityId));

                    if (entityOption.HasValue)
                    {
                        if (entityOption.Value is Storage storage)
                        {
                            return EVVANORGetAutoFillModeFromStorage(storage);
                        }
                    }
                }
                catch
                {
                }
            }

            return EVVANORAutoFillMode.None;
        }

        /// <summary>
        /// Returns None in three cases: the property was not found, it reads null, or reading or
        /// converting it throws.
        /// </summary>
        private EVVANORAutoFillMode EVVANORGetAutoFillModeFromStorage(Storage storage)
        {
            if (_cheatModeProperty == null)
            {
                return EVVANORAutoFillMode.None;
            }

            try
            {
                var mode = _cheatModeProperty.GetValue(storage);
                if (mode == null)
                {
                    return EVVANORAutoFillMode.None;
                }
                // Assumes the game's mode values match EVVANORAutoFillMode numerically.
                // EVVANORSetCheatMode converts the other way by the same number.
                return (EVVANORAutoFillMode)(int)mode;
            }
            catch
            {
                return EVVANORAutoFillMode.None;
            }
        }

        /// <summary>
        /// The config is keyed by the storage id's int value. Choosing None deletes the entry
        /// instead of storing None, so the config holds only active modes and
        /// EVVANORGetAutoFillMode falls back to reading the storage. The config is updated even if
        /// the storage call below cannot run.
        /// </summary>
        public void EVVANORSetAutoFillMode(Storage storage, EVVANORAutoFillMode mode)
        {
            int entityId = storage.Id.Value;

            if (mode == EVVANORAutoFillMode.None)
            {
                _evvanorConfig.AutoFillStates.Remove(entityId);
            }
            else
            {
                _evvanorConfig.AutoFillStates[entityId] = mode;
            }

            EVVANORSetCheatMode(storage, mode);
        }

        private void EVVANORSetCheatMode(Storage storage, EVVANORAutoFillMode mode)
        {
            // When the method or the enum type is missing, only a warning is logged and the
            // storage keeps its current mode, even though the caller has already changed the
            // config.
            if (_cheatSetCheatModeMethod == null || _storageCheatModeType == null)
            {
                Log.Warning("[EVVANOR] Cheat_SetCheatMode method not available, using fallback");
                return;
            }

            try
            {
                // Enum.ToObject turns the mode's number into a value of the game's enum type, so
                // mode 2 becomes the member whose value is 2.
                var cheatModeValue = Enum.ToObject(_storageCheatModeType, (int)mode);
                _cheatSetCheatModeMethod.Invoke(storage, new object[] { cheatModeValue });
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] Failed to set CheatMode: " + ex.Message);
            }
        }

        /// <summary>
        /// First tries the storage's own Cheat_ForceClear and returns as soon as it succeeds. If
        /// that method is missing or its call throws, it falls back to the internal Buffer. The
        /// buffer is cleared only when its HasValue field is true, and a missing property, field or
        /// Clear method leaves the storage unchanged without an error.
        /// </summary>
        public void EVVANORClearStorage(Storage storage)
        {
            if (_cheatForceClearMethod != null)
            {
                try
                {
                    _cheatForceClearMethod.Invoke(storage, null);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Error("[EVVANOR] Cheat_ForceClear failed: " + ex.Message);
                }
            }

            try
            {
                // Buffer is a non-public member declared on StorageBase, so it is looked up on
                // that type and not on Storage.
                var bufferProp = typeof(StorageBase).GetProperty("Buffer",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                if (bufferProp != null)
                {
                    var buffer = bufferProp.GetValue(storage);
                    if (buffer != null)
                    {
                        var hasValueField = buffer.GetType().GetField("HasValue",
                            BindingFlags.Public | BindingFlags.Instance);
                        if (hasValueField != null && (bool)hasValueField.GetValue(buffer))
                        {
                            var clearMethod = buffer.GetType().GetMethod("Clear",
                                BindingFlags.Public | BindingFlags.Instance);
                            if (clearMethod != null)
                            {
                                clearMethod.Invoke(buffer, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] Fallback clear failed: " + ex);
            }
        }

        /// <summary>
        /// Fills the buffer as far as it will take by offering Quantity.MaxValue to
        /// StoreAsMuchAsReturnStored, and discards the stored amount that call returns. Any
        /// reflection step that finds nothing returns silently. A buffer with no product (HasValue
        /// false) is left alone, and so is a storage whose ConstructionState is not Constructed.
        /// </summary>
        public void EVVANORFillStorage(Storage storage)
        {
            try
            {
                var bufferProp = typeof(StorageBase).GetProperty("Buffer",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                if (bufferProp == null)
                {
                    return;
                }

                var buffer = bufferProp.GetValue(storage);
                if (buffer == null)
                {
                    return;
                }

                var hasValueField = buffer.GetType().GetField("HasValue",
                    BindingFlags.Public | BindingFlags.Instance);
                if (hasValueField == null)
                {
                    return;
                }

                if (!(bool)hasValueField.GetValue(buffer))
                {
                    return;
                }

                var storeAsMuchMethod = buffer.GetType().GetMethod("StoreAsMuchAsReturnStored",
                    BindingFlags.Public | BindingFlags.Instance);
                if (storeAsMuchMethod == null)
                {
                    return;
                }

                if (storage.ConstructionState == ConstructionState.Constructed)
                {
                    storeAsMuchMethod.Invoke(buffer, new object[] { Quantity.MaxValue });
                }
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 填充存储失败: " + ex);
            }
        }

        /// <summary>
        /// Replays each saved entry through EVVANORSetCheatMode only, so the config is read but
        /// never rewritten here. Without EVVANORInit it returns at once. Ids that no longer resolve
        /// to a storage are skipped and kept in the config, and an exception for one entry is
        /// logged before the loop moves on.
        /// </summary>
        public void EVVANORApplySavedAutoFillStates()
        {
            if (_evvanorEntityManager == null || _evvanorConfig == null)
            {
                return;
            }

            foreach (var kvp in _evvanorConfig.AutoFillStates)
            {
                try
                {
                    var entityOption = _evvanorEntityManager.GetEntity(new EntityId(kvp.Key));

                    if (entityOption.HasValue && entityOption.Value is Storage storage)
                    {
                        EVVANORSetCheatMode(storage, kvp.Value);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning("[EVVANOR] Failed to apply auto fill state for entity " + kvp.Key + ": " + ex.Message);
                }
            }
        }
    }
}
