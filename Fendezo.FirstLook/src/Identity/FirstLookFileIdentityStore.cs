/*
 * Stores one UUID string as a small JSON object in a file, for the identity store interface. The
 * path defaults to a FirstLook folder under Unity's persistent data folder unless the constructor
 * is given a non-blank path. Save rewrites the whole file each time and creates the folder first.
 * Load turns a missing, blank, unreadable or malformed file into an empty string. Clear deletes
 * the file. I/O and JSON errors in all three are caught and logged as warnings, so callers only
 * ever see false or an empty string.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Fendezo.FirstLook.Identity
{
    public sealed class FirstLookFileIdentityStore : IFirstLookIdentityStore
    {
        public const string DefaultFileName = "firstlook_uuid.json";

        private readonly string _filePath;

        public FirstLookFileIdentityStore(string filePath = null)
        {
            // A null, empty or whitespace argument falls back to
            // persistentDataPath/FirstLook/firstlook_uuid.json.
            _filePath = string.IsNullOrWhiteSpace(filePath)
                ? Path.Combine(Application.persistentDataPath, "FirstLook", DefaultFileName)
                : filePath;
        }

        public string LoadUuid() => LoadFromFile();

        public bool SaveUuid(string uuid)
        {
            // Blank ids are rejected before any disk access, so a save cannot replace a stored id
            // with nothing.
            if (string.IsNullOrWhiteSpace(uuid))
                return false;

            try
            {
                var directory = Path.GetDirectoryName(_filePath);
                // A bare file name has an empty directory part, so folder creation is skipped and
                // the file is written relative to the working directory.
                if (!string.IsNullOrWhiteSpace(directory))
                    Directory.CreateDirectory(directory);
                var payload = JsonConvert.SerializeObject(new StoredIdentityRecord { Uuid = uuid });
                File.WriteAllText(_filePath, payload);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[FirstLook] Failed to persist anonymous UUID to '" + _filePath + "': " + ex.Message);
                return false;
            }
        }

        public void ClearUuid()
        {
            try
            {
                if (File.Exists(_filePath))
                    File.Delete(_filePath);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[FirstLook] Failed to clear anonymous UUID file '" + _filePath + "': " + ex.Message);
            }
        }

        private string LoadFromFile()
        {
            if (!File.Exists(_filePath))
                return string.Empty;

            try
            {
                // Surrounding whitespace is trimmed so a file holding only blank lines counts as
                // empty rather than as bad JSON.
                var raw = File.ReadAllText(_filePath).Trim();
                if (string.IsNullOrWhiteSpace(raw))
                    return string.Empty;

                var record = JsonConvert.DeserializeObject<StoredIdentityRecord>(raw);
                // A JSON null literal gives a null record, and an object without a uuid key leaves
                // Uuid null; both come back as an empty string.
                return record?.Uuid ?? string.Empty;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[FirstLook] Failed to read anonymous UUID file '" + _filePath + "': " + ex.Message);
                return string.Empty;
            }
        }

        private sealed class StoredIdentityRecord
        {
            [JsonProperty("uuid")] public string Uuid { get; set; }
        }
    }
}
