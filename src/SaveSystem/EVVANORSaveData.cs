/*
 * Flat form of the config that is written to disk and read back. Capacities and auto-fill modes
 * are maps keyed by id text with int values, and the two allow-all settings are plain lists of
 * ids.
 */
using System;
using System.Collections.Generic;

namespace EVVANOR.StorageMOD.SaveSystem
{
    [Serializable]
    public class EVVANORSaveData
    {
        public int Version { get; set; } = 1;

        public Dictionary<string, int> StorageCapacities { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> ProtoCapacities { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> AutoFillStates { get; set; } = new Dictionary<string, int>();
        public List<int> AllowAllStorages { get; set; } = new List<int>();
        public List<int> AllowAllTrucks { get; set; } = new List<int>();
    }
}
