/*
 * Keeps values keyed by string in memory as ints, floats, strings and longs in one container. At
 * Start the container is read as JSON from Db.bin in the database folder, and Save writes it back
 * whole, which also happens on OnDestroy. Until Save runs, changes exist only in memory. Each
 * value type has its own dictionary, so the same key can hold different values in Longs and in
 * Ints.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class LytDatabaseContainer
{
    public Dictionary<string,int> Ints = new Dictionary<string,int>();
    public Dictionary<string,float> Floats = new Dictionary<string,float>();
    public Dictionary<string,string> Strings = new Dictionary<string,string>();
    public Dictionary<string, long> Longs = new Dictionary<string, long>();
}

public class LytDatabase : MonoBehaviour
{
    /// <summary>
    /// Built on each access from LayestaSystem's current folder path.
    /// </summary>
    public string DatabaseFilePath => LayestaSystem.Instance.DatabaseFolderPath + "/Db.bin";

    public static LytDatabase Instance { get; private set; }

    /// <summary>
    /// Null until Start calls Load, so any Get or Set before then throws.
    /// </summary>
    private LytDatabaseContainer container;

    void Start()
    {
        Instance = this;
        Load();
    }

    private void OnDestroy()
    {
        Save();
    }

    public void Save()
    {
        File.WriteAllText(DatabaseFilePath, JsonConvert.SerializeObject(container));
    }
    public void Load()
    {
        // A missing file, an unreadable file or a null result all start an empty store, which the
        // next Save writes over the old file.
        if (File.Exists(DatabaseFilePath))
        {
            try
            {
                container = JsonConvert.DeserializeObject<LytDatabaseContainer>(File.ReadAllText(DatabaseFilePath));
                if (container == null)
                {
                    container = new LytDatabaseContainer();
                }
            }
            catch (System.Exception)
            {
                container = new LytDatabaseContainer();
            }
        }
        else
        {
            container = new LytDatabaseContainer();
        }
    }

    public long GetLong(string key,long ifNotExist)
    {
        // Getters return ifNotExist for absent keys without adding them, while setters add or
        // overwrite.
        if (!container.Longs.ContainsKey(key))
        {
            return ifNotExist;
        }
        return container.Longs[key];
    }

    public int GetInt(string key, int ifNotExist)
    {
        if (!container.Ints.ContainsKey(key))
        {
            return ifNotExist;
        }
        return container.Ints[key];
    }

    public float GetFloat(string key, float ifNotExist)
    {
        if (!container.Floats.ContainsKey(key))
        {
            return ifNotExist;
        }
        return container.Floats[key];
    }

    public string GetString(string key, string ifNotExist)
    {
        if (!container.Strings.ContainsKey(key))
        {
            return ifNotExist;
        }
        return container.Strings[key];
    }

    public void SetLong(string key, long value)
    {
        container.Longs[key] = value;
    }

    public void SetInt(string key,int value)
    {
        container.Ints[key] = value;
    }

    public void SetFloat(string key, float value)
    {
        container.Floats[key] = value;
    }

    public void SetString(string key, string value)
    {
        container.Strings[key] = value;
    }
}
