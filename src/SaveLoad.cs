using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Keeps the working state of the current game (typed key/value stores that world objects write
/// in Save() and read in Start()) and the save slots in PlayerPrefs. It sits on the first scene's
/// persistent object with Global, so the working state carries across level changes.
/// A slot is one PlayerPrefs string under the save Id: one line per record, fields joined by "|",
/// each field escaped, e.g. "Bool|Door-1234:_isOpen|True". The list of slots is "SaveGameEntries",
/// one "Id|Caption|Age|Playtime" line per save.
/// </summary>
public class SaveLoad : MonoBehaviour
{
    private const string _entriesKey = "SaveGameEntries";
    private const string _autoSaveMarker = "AutoSave";

    private Dictionary<string, bool> _savedBools = new Dictionary<string, bool>();
    private Dictionary<string, int> _savedInts = new Dictionary<string, int>();
    private Dictionary<string, float> _savedFloats = new Dictionary<string, float>();
    private Dictionary<string, string> _savedStrings = new Dictionary<string, string>();
    private List<SaveGame> _saveGames = new List<SaveGame>();

    // SaveLoad class singleton
    private static SaveLoad _privateInstance = null;
    public static SaveLoad Instance
    {
        get
        {
            if (_privateInstance == null)
            {
                _privateInstance = (SaveLoad)FindObjectOfType(typeof(SaveLoad));
            }
            return _privateInstance;
        }
    }

    /// <summary>
    /// Id of the slot this session was loaded from; empty for a new game.
    /// </summary>
    public string CurrentSaveGuid { get; set; } = string.Empty;

    /// <summary>
    /// Caption of the loaded slot; null for a new game, so that an empty name is not refused as
    /// the active save. The save dialog refuses this name.
    /// </summary>
    public string CurrentLoadName
    {
        get { return CurrentSaveGuid.Length > 0 ? GetCaptionOfEntry(CurrentSaveGuid) : null; }
    }

    /// <summary>
    /// Never null; empty until ReadSaveGameEntries runs.
    /// </summary>
    public List<SaveGame> SaveGames
    {
        get { return _saveGames; }
    }

    #region Working state

    // The third argument is accepted because callers pass string.Empty; every key lives in the one
    // working state, unprefixed, so keys built by callers are the whole key.
    public void SaveBool(string key, bool value, string saveGuid = "")
    {
        _savedBools[key] = value;
    }

    public void SaveInt(string key, int value, string saveGuid = "")
    {
        _savedInts[key] = value;
    }

    public void SaveFloat(string key, float value, string saveGuid = "")
    {
        _savedFloats[key] = value;
    }

    public void SaveString(string key, string value, string saveGuid = "")
    {
        _savedStrings[key] = value ?? string.Empty;
    }

    // A missing key reads as the type's default (false, 0, 0f, "").
    public bool LoadBool(string key)
    {
        bool value;
        _savedBools.TryGetValue(key, out value);
        return value;
    }

    public int LoadInt(string key)
    {
        int value;
        _savedInts.TryGetValue(key, out value);
        return value;
    }

    public float LoadFloat(string key)
    {
        float value;
        _savedFloats.TryGetValue(key, out value);
        return value;
    }

    public string LoadString(string key)
    {
        string value;
        return _savedStrings.TryGetValue(key, out value) ? value : string.Empty;
    }

    public bool KeyExistsBool(string key)
    {
        return _savedBools.ContainsKey(key);
    }

    public bool KeyExistsInt(string key)
    {
        return _savedInts.ContainsKey(key);
    }

    public bool KeyExistsFloat(string key)
    {
        return _savedFloats.ContainsKey(key);
    }

    public bool KeyExistsString(string key)
    {
        return _savedStrings.ContainsKey(key);
    }

    /// <summary>
    /// Empties the working state and the conditional triggers so a new game starts from nothing.
    /// The save slots and the save list are kept.
    /// </summary>
    public void DeleteAllSavedData()
    {
        _savedBools.Clear();
        _savedInts.Clear();
        _savedFloats.Clear();
        _savedStrings.Clear();
        Global.Instance.ConditionalTriggers.Clear();
    }

    #endregion

    #region Save slots

    /// <summary>
    /// Rebuilds SaveGames from PlayerPrefs; an empty or missing list gives no entries.
    /// </summary>
    public void ReadSaveGameEntries()
    {
        _saveGames.Clear();
        foreach (string record in PlayerPrefs.GetString(_entriesKey, string.Empty).Split('\n'))
        {
            string[] fields = SplitLine(record);
            double age;
            if (fields.Length == 4 && double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out age))
            {
                _saveGames.Add(new SaveGame { Id = fields[0], Caption = fields[1], Age = age, Playtime = fields[3] });
            }
        }
    }

    /// <summary>
    /// Newest first. The sort is stable and keeps the same list.
    /// </summary>
    public void SortSavedGames()
    {
        List<SaveGame> sorted = _saveGames.OrderByDescending(x => x.Age).ToList();
        _saveGames.Clear();
        _saveGames.AddRange(sorted);
    }

    public string GetCaptionOfEntry(string id)
    {
        SaveGame entry = _saveGames.Find(x => x.Id == id);
        return entry != null ? entry.Caption : string.Empty;
    }

    /// <summary>
    /// Manual save names may not contain "AutoSave", so the word is what marks an autosave.
    /// </summary>
    public string GetAutosaveName()
    {
        if (Location.Instance != null && Location.Instance.Caption.Length > 0)
        {
            return string.Format("{0} - {1}", _autoSaveMarker, Location.Instance.Caption);
        }
        return _autoSaveMarker;
    }

    public void DeleteGame(string id)
    {
        SaveGame entry = _saveGames.Find(x => x.Id == id);
        if (entry != null)
        {
            RemoveEntry(entry);
            WriteSaveGameEntries();
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Gathers the scene into the working state, then writes it with the party and the conditional
    /// triggers into a slot. A manual save overwrites the row picked in the save dialog and deletes
    /// every AutoSave; an autosave always takes a new slot and only the newest
    /// Global.MaximumAutoSaveGames autosaves are kept.
    /// </summary>
    public void ExecuteSaveGame(string caption)
    {
        // Location and Player carry no Recordable, so they are saved directly. The search is fresh
        // because Location's cache may miss objects spawned since it started.
        foreach (Recordable recordable in FindObjectsOfType(typeof(Recordable)))
        {
            recordable.CallSave();
        }
        if (Location.Instance != null)
        {
            Location.Instance.Save();
        }
        if (Player.Instance != null)
        {
            Player.Instance.Save();
        }

        bool isAutoSave = caption.Contains(_autoSaveMarker);
        SaveGame target = null;
        if (!isAutoSave)
        {
            string picked = InterfaceResponse.Instance != null ? InterfaceResponse.Instance.SelectedSaveGameEntry : string.Empty;
            target = _saveGames.Find(x => x.Id == picked);
            // The pick is used once; the dialog does not clear it when it closes.
            if (InterfaceResponse.Instance != null)
            {
                InterfaceResponse.Instance.SelectedSaveGameEntry = string.Empty;
            }
            foreach (SaveGame autoSave in _saveGames.FindAll(x => x.Caption.Contains(_autoSaveMarker)))
            {
                RemoveEntry(autoSave);
            }
        }
        string id = target != null ? target.Id : Guid.NewGuid().ToString();
        _saveGames.RemoveAll(x => x.Id == id);

        double age = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        _saveGames.Add(new SaveGame { Id = id, Caption = caption, Age = age, Playtime = Party.Instance.GetPlaytimeAsString() });
        PlayerPrefs.SetString(id, WriteSlot());

        if (isAutoSave)
        {
            foreach (SaveGame oldAutoSave in _saveGames.Where(x => x.Caption.Contains(_autoSaveMarker)).OrderByDescending(x => x.Age).Skip(Global.MaximumAutoSaveGames).ToList())
            {
                RemoveEntry(oldAutoSave);
            }
        }
        WriteSaveGameEntries();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Restores the working state, the party and the conditional triggers from a slot, then loads
    /// the saved location. Spawn point 0 makes Location.Start put the player back at PlayerX/Y/Z.
    /// </summary>
    public void ExecuteLoadGame(string id)
    {
        ReadSlot(PlayerPrefs.GetString(id, string.Empty));
        CurrentSaveGuid = id;
        Global.Instance.LoadLocation(LoadString("PlayerLocation"), 0, LoadString("PlayerFacing"), false);
    }

    #endregion

    #region Private

    private void RemoveEntry(SaveGame entry)
    {
        _saveGames.Remove(entry);
        PlayerPrefs.DeleteKey(entry.Id);
        if (entry.Id == CurrentSaveGuid)
        {
            CurrentSaveGuid = string.Empty;
        }
    }

    private void WriteSaveGameEntries()
    {
        PlayerPrefs.SetString(_entriesKey, string.Join("\n", _saveGames.Select(x => JoinLine(x.Id, x.Caption, ToText(x.Age), x.Playtime)).ToArray()));
    }

    /// <summary>
    /// The inventory goes before the characters, whose equipment is written as inventory indexes.
    /// </summary>
    private string WriteSlot()
    {
        Party party = Party.Instance;
        List<string> lines = new List<string>();
        foreach (KeyValuePair<string, bool> pair in _savedBools) { lines.Add(JoinLine("Bool", pair.Key, ToText(pair.Value))); }
        foreach (KeyValuePair<string, int> pair in _savedInts) { lines.Add(JoinLine("Int", pair.Key, ToText(pair.Value))); }
        foreach (KeyValuePair<string, float> pair in _savedFloats) { lines.Add(JoinLine("Float", pair.Key, ToText(pair.Value))); }
        foreach (KeyValuePair<string, string> pair in _savedStrings) { lines.Add(JoinLine("String", pair.Key, pair.Value)); }
        lines.Add(JoinLine("Party", ToText(party.ArrowCount), ToText(party.GoldCount), ToText(party.TotemCount), ToText(party.Playtime)));
        foreach (string map in party.Maps) { lines.Add(JoinLine("Map", map)); }
        foreach (ItemData item in party.Inventory) { lines.Add(WriteObject("Item", item, party.Inventory)); }
        foreach (Character character in party.Characters) { lines.Add(WriteObject("Character", character, party.Inventory)); }
        foreach (StatusEffect statusEffect in party.StatusEffects) { lines.Add(WriteObject("Status", statusEffect, party.Inventory)); }
        lines.Add(JoinLine("Triggers", Global.Instance.ConditionalTriggers_ToCsv()));
        return string.Join("\n", lines.ToArray());
    }

    private void ReadSlot(string slot)
    {
        Party party = Party.Instance;
        _savedBools.Clear();
        _savedInts.Clear();
        _savedFloats.Clear();
        _savedStrings.Clear();
        party.Characters.Clear();
        party.Inventory.Clear();
        party.Maps.Clear();
        party.StatusEffects.Clear();
        string triggers = string.Empty;
        foreach (string line in slot.Split('\n'))
        {
            string[] fields = SplitLine(line);
            switch (fields[0])
            {
                case "Bool": _savedBools[fields[1]] = (bool)FromText(fields[2], typeof(bool)); break;
                case "Int": _savedInts[fields[1]] = (int)FromText(fields[2], typeof(int)); break;
                case "Float": _savedFloats[fields[1]] = (float)FromText(fields[2], typeof(float)); break;
                case "String": _savedStrings[fields[1]] = fields[2]; break;
                case "Party":
                    party.ArrowCount = (int)FromText(fields[1], typeof(int));
                    party.GoldCount = (int)FromText(fields[2], typeof(int));
                    party.TotemCount = (int)FromText(fields[3], typeof(int));
                    party.Playtime = (int)FromText(fields[4], typeof(int));
                    break;
                case "Map": party.Maps.Add(fields[1]); break;
                case "Item": party.Inventory.Add((ItemData)ReadObject(new ItemData(), fields, party.Inventory)); break;
                case "Character": party.Characters.Add((Character)ReadObject(new Character(), fields, party.Inventory)); break;
                case "Status": party.StatusEffects.Add((StatusEffect)ReadObject(new StatusEffect(), fields, party.Inventory)); break;
                case "Triggers": triggers = fields[1]; break;
            }
        }
        // Stone bonuses and the XP multiplier read the party, so effective stats come last.
        foreach (Character character in party.Characters)
        {
            character.CalculateEffectiveStats();
        }
        Global.Instance.ConditionalTriggers_Reconstitute(triggers);
    }

    /// <summary>
    /// One Name=Value field per public read/write property of a plain type; a null value is left
    /// out and reads back as null. ItemData properties become indexes into the inventory (-1 for an
    /// empty slot). IsCoolingDown is transient and is not kept.
    /// </summary>
    private string WriteObject(string tag, object source, List<ItemData> inventory)
    {
        List<string> fields = new List<string> { tag };
        foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = property.PropertyType;
            if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || property.Name == "IsCoolingDown")
            {
                continue;
            }
            if (type == typeof(ItemData))
            {
                fields.Add(string.Format("{0}={1}", property.Name, ToText(inventory.IndexOf((ItemData)property.GetValue(source, null)))));
            }
            else if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                object value = property.GetValue(source, null);
                if (value != null)
                {
                    fields.Add(string.Format("{0}={1}", property.Name, ToText(value)));
                }
            }
        }
        return JoinLine(fields.ToArray());
    }

    private object ReadObject(object target, string[] fields, List<ItemData> inventory)
    {
        for (int i = 1; i < fields.Length; i++)
        {
            int split = fields[i].IndexOf('=');
            PropertyInfo property = split > 0 ? target.GetType().GetProperty(fields[i].Substring(0, split)) : null;
            if (property == null || !property.CanWrite)
            {
                continue;
            }
            string text = fields[i].Substring(split + 1);
            if (property.PropertyType == typeof(ItemData))
            {
                int index = (int)FromText(text, typeof(int));
                property.SetValue(target, index >= 0 && index < inventory.Count ? inventory[index] : null, null);
            }
            else
            {
                property.SetValue(target, FromText(text, property.PropertyType), null);
            }
        }
        return target;
    }

    // Numbers are written culture-free and round-trip exactly.
    private string ToText(object value)
    {
        if (value is float) { return ((float)value).ToString("R", CultureInfo.InvariantCulture); }
        if (value is double) { return ((double)value).ToString("R", CultureInfo.InvariantCulture); }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private object FromText(string text, Type type)
    {
        if (type.IsEnum) { return Enum.Parse(type, text); }
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // Fields are escaped, so captions, keys and values may hold "|", "=" or line breaks.
    private string JoinLine(params string[] fields)
    {
        return string.Join("|", fields.Select(x => Uri.EscapeDataString(x ?? string.Empty)).ToArray());
    }

    private string[] SplitLine(string line)
    {
        return line.Split('|').Select(x => Uri.UnescapeDataString(x)).ToArray();
    }

    #endregion
}
