/*
 * Saves the shared config to a small hand-written JSON file and reads it back. Initialize must run
 * first: it sets the mod folder, an optional game saves folder, a file-safe form of the save name
 * and the config that both directions use. SaveAll copies the config into an EVVANORSaveData and
 * writes the same text to the mod folder and, if a path was given, to a folder under the game
 * saves path. LoadAndApplyAll prefers the game saves copy, falls back to the mod folder copy and
 * merges what it finds into the config. Writing and parsing use string building and regular
 * expressions shaped for exactly this file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using EVVANOR.StorageMOD.Core;
using Mafi;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;

namespace EVVANOR.StorageMOD.SaveSystem
{
    public static class EVVANORSaveLoadManager
    {
        /// <summary>
        /// Set only by Initialize. Until then, SaveAll and LoadAndApplyAll log a warning and do
        /// nothing.
        /// </summary>
        private static string _modRootPath;
        private static string _gameSavesPath;
        private static string _gameName;
        private static bool _initialized;
        private static EVVANORStorageConfig _config;

        /// <summary>
        /// gameName is sanitized so it can be used as a file and folder name. A null or empty
        /// gameSavesPath turns off the second copy.
        /// </summary>
        public static void Initialize(string modRootPath, string gameName, EVVANORStorageConfig config, string gameSavesPath = null)
        {
            _modRootPath = modRootPath;
            _gameName = SanitizeFilename(gameName);
            _gameSavesPath = gameSavesPath;
            _config = config;
            _initialized = true;
        }

        public static void SaveAll()
        {
            if (!_initialized)
            {
                Log.Warning("[EVVANOR] 保存系统未初始化, 跳过保存");
                return;
            }

            try
            {
                var data = new EVVANORSaveData();

                // Each section is skipped when the config or that collection is null, so it is
                // written as an empty section.
                if (_config?.StorageCapacities != null)
                {
                    foreach (var kvp in _config.StorageCapacities)
                    {
                        // Storage keys are written as the id's text, which is the entity id in
                        // decimal.
                        data.StorageCapacities[kvp.Key.Value] = kvp.Value;
                    }
                }

                if (_config?.ProtoCapacities != null)
                {
                    foreach (var kvp in _config.ProtoCapacities)
                    {
                        data.ProtoCapacities[kvp.Key] = kvp.Value;
                    }
                }

                // The key is the entity id and the value is the mode's number.
                if (_config?.AutoFillStates != null)
                {
                    foreach (var kvp in _config.AutoFillStates)
                    {
                        data.AutoFillStates[kvp.Key.ToString()] = (int)kvp.Value;
                    }
                }

                if (_config?.AllowAllStorages != null)
                {
                    data.AllowAllStorages.AddRange(_config.AllowAllStorages);
                }

                if (_config?.AllowAllTrucks != null)
                {
                    data.AllowAllTrucks.AddRange(_config.AllowAllTrucks);
                }

                // The mod folder copy is written first. If it throws, the outer catch ends the
                // save before the second copy is written. The game saves copy has its own catch,
                // so its failure does not undo the first copy.
                SaveToModDirectory(data);
                SaveToGameSavesDirectory(data);
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 保存失败: " + ex.Message);
            }
        }

        public static void LoadAndApplyAll()
        {
            if (!_initialized)
            {
                Log.Warning("[EVVANOR] 保存系统未初始化, 跳过加载");
                return;
            }

            try
            {
                // The copy beside the game saves wins. The mod folder is read only when that copy
                // is absent, unreadable or fails to parse. When neither copy exists, the config is
                // left untouched.
                var data = LoadFromGameSavesDirectory();

                if (data == null)
                {
                    data = LoadFromModDirectory();
                }

                if (data == null)
                {
                    return;
                }

                ApplyData(data);
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 加载失败: " + ex.Message);
            }
        }

        private static void SaveToModDirectory(EVVANORSaveData data)
        {
            // The saves folder is created on the first save. The file is named after the sanitized
            // game name, so a save named My/Save becomes My_Save.json.
            var saveDir = Path.Combine(_modRootPath, "saves");

            if (!Directory.Exists(saveDir))
            {
                Directory.CreateDirectory(saveDir);
            }

            var filePath = Path.Combine(saveDir, _gameName + ".json");

            var json = WriteSimpleJson(data);
            File.WriteAllText(filePath, json, Encoding.UTF8);
        }

        private static void SaveToGameSavesDirectory(EVVANORSaveData data)
        {
            if (string.IsNullOrEmpty(_gameSavesPath))
            {
                return;
            }

            try
            {
                var gameSaveDir = Path.Combine(_gameSavesPath, _gameName);

                if (!Directory.Exists(gameSaveDir))
                {
                    Directory.CreateDirectory(gameSaveDir);
                }

                // Each game gets its own folder holding a fixed file name, so the game name is
                // carried by the folder and not by the file.
                var filePath = Path.Combine(gameSaveDir, "TorvoDor.json");

                var json = WriteSimpleJson(data);
                File.WriteAllText(filePath, json, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 保存到游戏存档目录失败: " + ex.Message);
            }
        }

        private static EVVANORSaveData LoadFromGameSavesDirectory()
        {
            if (string.IsNullOrEmpty(_gameSavesPath))
            {
                return null;
            }

            try
            {
                var filePath = Path.Combine(_gameSavesPath, _gameName, "TorvoDor.json");

                if (File.Exists(filePath))
                {
                    return ParseSimpleJson(File.ReadAllText(filePath, Encoding.UTF8));
                }
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 从游戏存档目录加载失败: " + ex.Message);
            }

            return null;
        }

        private static EVVANORSaveData LoadFromModDirectory()
        {
            try
            {
                var filePath = Path.Combine(_modRootPath, "saves", _gameName + ".json");

                if (File.Exists(filePath))
                {
                    return ParseSimpleJson(File.ReadAllText(filePath, Encoding.UTF8));
                }
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 从MOD目录加载失败: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Merges instead of replacing. Capacity and auto-fill entries from the file overwrite
        /// entries with the same key and leave other config entries in place. The two id lists are
        /// cleared and refilled without duplicates. Does nothing when there is no config.
        /// </summary>
        private static void ApplyData(EVVANORSaveData data)
        {
            if (_config == null)
            {
                return;
            }

            foreach (var kvp in data.StorageCapacities)
            {
                try
                {
                    var entityId = new StaticEntityProto.ID(kvp.Key);
                    _config.StorageCapacities[entityId] = kvp.Value;
                }
                catch (Exception ex)
                {
                    Log.Error("[EVVANOR] 应用存储容量失败 " + kvp.Key + ": " + ex.Message);
                }
            }

            foreach (var kvp in data.ProtoCapacities)
            {
                _config.ProtoCapacities[kvp.Key] = kvp.Value;
            }

            foreach (var kvp in data.AutoFillStates)
            {
                try
                {
                    // Keys must be decimal entity ids; a key that int.Parse rejects is logged and
                    // skipped on its own. The number is cast to the mode without checking that it
                    // names a defined mode.
                    _config.AutoFillStates[int.Parse(kvp.Key)] = (EVVANORAutoFillMode)kvp.Value;
                }
                catch (Exception ex)
                {
                    Log.Error("[EVVANOR] 应用自动填充状态失败 " + kvp.Key + ": " + ex.Message);
                }
            }

            // For example, a file list of 4, 7, 4 leaves the config list as 4, 7.
            _config.AllowAllStorages.Clear();
            foreach (var id in data.AllowAllStorages)
            {
                if (!_config.AllowAllStorages.Contains(id))
                {
                    _config.AllowAllStorages.Add(id);
                }
            }

            _config.AllowAllTrucks.Clear();
            foreach (var id in data.AllowAllTrucks)
            {
                if (!_config.AllowAllTrucks.Contains(id))
                {
                    _config.AllowAllTrucks.Add(id);
                }
            }
        }

        /// <summary>
        /// Replaces each character the platform forbids in file names with an underscore. A null or
        /// empty name becomes UnknownSave.
        /// </summary>
        private static string SanitizeFilename(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return "UnknownSave";
            }

            foreach (var c in Path.GetInvalidFileNameChars())
            {
                filename = filename.Replace(c, '_');
            }
            return filename;
        }

        /// <summary>
        /// Produces the fixed layout that ParseSimpleJson expects: one object per map and one array
        /// per list, with a comma after every item except the last. Keys are written between quotes
        /// exactly as they are, with no escaping.
        /// </summary>
        private static string WriteSimpleJson(EVVANORSaveData data)
        {
            var sb = new StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine("  \"version\": " + data.Version + ",");

            sb.AppendLine("  \"storageCapacities\": {");
            int count = 0;
            foreach (var kvp in data.StorageCapacities)
            {
                sb.Append("    \"" + kvp.Key + "\": " + kvp.Value);
                count++;
                if (count < data.StorageCapacities.Count)
                    sb.Append(",");
                sb.AppendLine();
            }
            sb.AppendLine("  },");

            sb.AppendLine("  \"protoCapacities\": {");
            count = 0;
            foreach (var kvp in data.ProtoCapacities)
            {
                sb.Append("    \"" + kvp.Key + "\": " + kvp.Value);
                count++;
                if (count < data.ProtoCapacities.Count)
                    sb.Append(",");
                sb.AppendLine();
            }
            sb.AppendLine("  },");

            sb.AppendLine("  \"autoFillStates\": {");
            count = 0;
            foreach (var kvp in data.AutoFillStates)
            {
                sb.Append("    \"" + kvp.Key + "\": " + kvp.Value);
                count++;
                if (count < data.AutoFillStates.Count)
                    sb.Append(",");
                sb.AppendLine();
            }
            sb.AppendLine("  },");

            sb.AppendLine("  \"allowAllStorages\": [");
            for (int i = 0; i < data.AllowAllStorages.Count; i++)
            {
                sb.Append("    " + data.AllowAllStorages[i]);
                if (i < data.AllowAllStorages.Count - 1)
                    sb.Append(",");
                sb.AppendLine();
            }
            sb.AppendLine("  ],");

            sb.AppendLine("  \"allowAllTrucks\": [");
            for (int i = 0; i < data.AllowAllTrucks.Count; i++)
            {
                sb.Append("    " + data.AllowAllTrucks[i]);
                if (i < data.AllowAllTrucks.Count - 1)
                    sb.Append(",");
                sb.AppendLine();
            }
            sb.AppendLine("  ]");

            sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>
        /// Each section is found by its own regex over the whole text, so sections may be missing
        /// or in any order, and a missing section leaves that collection empty. Returns null for
        /// blank text or when parsing throws, for instance on a number too large for int.
        /// </summary>
        private static EVVANORSaveData ParseSimpleJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            var data = new EVVANORSaveData();

            try
            {
                var versionMatch = Regex.Match(json, "\"version\"\\s*:\\s*(\\d+)");
                if (versionMatch.Success)
                {
                    data.Version = int.Parse(versionMatch.Groups[1].Value);
                }

                // The section body runs up to the first closing brace, which works only because
                // the values are flat numbers.
                var storageCapacitiesMatch = Regex.Match(json, "\"storageCapacities\"\\s*:\\s*\\{([^}]*)\\}");
                if (storageCapacitiesMatch.Success)
                {
                    ParseDictInts(storageCapacitiesMatch.Groups[1].Value, data.StorageCapacities);
                }

                var protoCapacitiesMatch = Regex.Match(json, "\"protoCapacities\"\\s*:\\s*\\{([^}]*)\\}");
                if (protoCapacitiesMatch.Success)
                {
                    ParseDictInts(protoCapacitiesMatch.Groups[1].Value, data.ProtoCapacities);
                }

                var autoFillStatesMatch = Regex.Match(json, "\"autoFillStates\"\\s*:\\s*\\{([^}]*)\\}");
                if (autoFillStatesMatch.Success)
                {
                    ParseDictInts(autoFillStatesMatch.Groups[1].Value, data.AutoFillStates);
                }

                var allowAllStoragesMatch = Regex.Match(json, "\"allowAllStorages\"\\s*:\\s*\\[([^\\]]*)\\]");
                if (allowAllStoragesMatch.Success)
                {
                    ParseListInts(allowAllStoragesMatch.Groups[1].Value, data.AllowAllStorages);
                }

                var allowAllTrucksMatch = Regex.Match(json, "\"allowAllTrucks\"\\s*:\\s*\\[([^\\]]*)\\]");
                if (allowAllTrucksMatch.Success)
                {
                    ParseListInts(allowAllTrucksMatch.Groups[1].Value, data.AllowAllTrucks);
                }
            }
            catch (Exception ex)
            {
                Log.Error("[EVVANOR] 解析JSON失败: " + ex.Message);
                return null;
            }

            return data;
        }

        private static void ParseDictInts(string content, Dictionary<string, int> dict)
        {
            // Takes only quoted keys followed by unsigned digits and ignores anything else between
            // commas. If a key appears twice, its last value is kept.
            var pairs = Regex.Matches(content, "\"([^\"]+)\"\\s*:\\s*(\\d+)");
            foreach (Match match in pairs)
            {
                var key = match.Groups[1].Value;
                var value = int.Parse(match.Groups[2].Value);
                dict[key] = value;
            }
        }

        private static void ParseListInts(string content, List<int> list)
        {
            // Takes every run of digits in the array body, in order. Duplicates are kept here and
            // dropped later in ApplyData.
            var numbers = Regex.Matches(content, "(\\d+)");
            foreach (Match match in numbers)
            {
                list.Add(int.Parse(match.Groups[1].Value));
            }
        }
    }
}
