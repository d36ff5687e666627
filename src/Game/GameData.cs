/*
 * The game's static data store: loads the data files, holds the scenarios, kingdoms, cities,
 * generals, skills and equipment, and saves and loads the game in play.
 * Data rows look like [1, ^name^, ^text^, 184, true ]: fields split by commas, a ^-quoted field
 * may hold commas, lines that are not rows are skipped. Saves are JSON of the records' own fields
 * (those not marked NonSerialized); generals get their data row back after a load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;

namespace Game
{
public static class GameData
{
    public static string SAVE_PATH = Application.persistentDataPath;

    /// <summary>
    /// The autosave uses slot 8, so it writes save8.sav and save8.txt, and its index line begins
    /// "9." because SaveGamePlay shows index + 1.
    /// </summary>
    private const int AUTO_SAVE_INDEX = 8;
    private const string BATTLE_SAVE = "battle.sav";

    /// <summary>
    /// Set by InitGameData: true reads rows from Data/&lt;name&gt;.txt on disk, false from the
    /// Resources asset Data/&lt;name&gt;.
    /// </summary>
    private static bool _external;
    private static GameScenario[] _scenarios = new GameScenario[0];
    private static GameOrder[] _orders = new GameOrder[0];
    private static List<Skill> _skills = new List<Skill>();
    private static List<Equipment> _equipments = new List<Equipment>();
    private static BattleField[] _battleFields = new BattleField[0];
    private static List<Kingdom> _kingdoms = new List<Kingdom>();
    private static List<City> _cities = new List<City>();
    private static List<General> _generals = new List<General>();
    /// <summary>
    /// Data rows of the current scenario's generals, keyed by the id in their first field; Restore
    /// reads them again after a load.
    /// </summary>
    private static Dictionary<short, string[]> _generalRows = new Dictionary<short, string[]>();
    private static GamePlay _gamePlay;

    /// <summary>Everything a save holds, written as one graph so shared references stay shared.</summary>
    private class SaveData
    {
        public GamePlay Play;
        public List<Kingdom> Kingdoms;
        public List<City> Cities;
        public List<General> Generals;
        public List<Equipment> Equipments;
        public BattleData Battle;
    }

    /// <summary>
    /// Loads the tables that do not depend on a scenario; it has to run before StartGamePlay, which
    /// looks scenarios up in _scenarios. A battle field row is [id, castle x, castle y, terrain].
    /// </summary>
    public static void InitGameData(bool external)
    {
        _external = external;
        _scenarios = ReadRows("Scenario").Select(r => new GameScenario(r)).ToArray();
        _orders = ReadRows("Order").Select(r => new GameOrder(r)).ToArray();
        _skills = ReadRows("Skill").Select(r => new Skill(r)).ToList();
        _equipments = ReadRows("Equipment").Select(r => new Equipment(r)).ToList();
        _battleFields = ReadRows("BattleField").Select(r => new BattleField
        {
            Id = short.Parse(r[0]), CastleLocation = new Point(int.Parse(r[1]), int.Parse(r[2])), Terrain = r[3]
        }).ToArray();
    }

    /// <summary>
    /// A missing file or asset gives an empty string, so ReadRows returns no rows instead of
    /// throwing.
    /// </summary>
    private static string ReadText(string name)
    {
        if (_external)
        {
            var path = Path.Combine("Data", name + ".txt");
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }
        var asset = Resources.Load<TextAsset>("Data/" + name);
        return asset == null ? string.Empty : asset.text;
    }

    /// <summary>
    /// Trim also removes the '\r' of CRLF lines; only lines wrapped in [ ] become rows, and the
    /// brackets are cut off before parsing.
    /// </summary>
    private static List<string[]> ReadRows(string name)
    {
        var rows = new List<string[]>();
        foreach (var raw in ReadText(name).Split('\n'))
        {
            var line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                rows.Add(ParseRow(line.Substring(1, line.Length - 2)));
            }
        }
        return rows;
    }

    /// <summary>
    /// Trace of "1, ^a,b^, 3": "1" ends at the first comma; the caret field collects "a,b" up to
    /// the caret that comes before ", 3"; then "3" runs to the end, giving ["1", "a,b", "3"].
    /// Because the loop runs while i &lt;= Length, a trailing comma adds an empty last field, and
    /// an empty row gives one empty field.
    /// </summary>
    private static string[] ParseRow(string line)
    {
        var fields = new List<string>();
        int i = 0;
        while (i <= line.Length)
        {
            while (i < line.Length && line[i] == ' ') i++;
            var field = new StringBuilder();
            if (i < line.Length && line[i] == '^')
            {
                // A quoted field ends at the caret that is followed by a comma or the row's end.
                i++;
                while (i < line.Length)
                {
                    // A caret followed only by spaces closes the field and ends the row.
                    if (line[i] == '^' && line.Substring(i + 1).TrimStart().Length == 0) { i = line.Length; break; }
                    // Jumps to the comma after the closing caret, passing any spaces; the i++
                    // below then steps past that comma. A caret that is not followed by a comma or
                    // the row's end stays in the text.
                    if (line[i] == '^' && line.Substring(i + 1).TrimStart().StartsWith(",")) { i = line.IndexOf(',', i); break; }
                    field.Append(line[i++]);
                }
                fields.Add(field.ToString());
            }
            else
            {
                // An unquoted field runs to the next comma, or to the row's end, and is trimmed.
                int end = line.IndexOf(',', i);
                if (end < 0) end = line.Length;
                fields.Add(line.Substring(i, end - i).Trim());
                i = end;
            }
            i++;
        }
        return fields.ToArray();
    }

    /// <summary>Reads an id list such as "1|5|12" (also split by spaces or semicolons).</summary>
    public static short[] GetIdsByData(string data)
    {
        // Null or empty gives an empty array. "1|5 12" gives [1, 5, 12]; short.Parse throws on any
        // token that is not a number.
        if (string.IsNullOrEmpty(data)) return new short[0];
        return data.Split(new[] { '|', ';', ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(short.Parse).ToArray();
    }

    /// <summary>
    /// GetAllScenarios and GetAllOrders hand out the stored arrays, while the list-backed getters
    /// return fresh copies with ToArray; the ById lookups return null when no id matches.
    /// </summary>
    public static GameScenario[] GetAllScenarios() { return _scenarios; }

    public static GameScenario GetScenarioById(short id) { return _scenarios.FirstOrDefault(s => s.Id == id); }

    public static GameOrder[] GetAllOrders() { return _orders; }

    public static BattleField GetBattleFieldById(short id) { return _battleFields.FirstOrDefault(f => f.Id == id); }

    public static Skill[] GetAllSkills() { return _skills.ToArray(); }

    public static Skill GetSkillById(short id) { return _skills.FirstOrDefault(s => s.Id == id); }

    public static Equipment[] GetAllEquipments(EquipmentType type)
    {
        return _equipments.Where(e => type == EquipmentType.All || e.Type == type).ToArray();
    }

    public static Equipment GetEquipmentById(short id) { return _equipments.FirstOrDefault(e => e.Id == id); }

    public static Equipment[] GetEquipmentsByType(EquipmentGainMethod method, EquipmentType type)
    {
        // GainMethod is compared as bit flags, and any shared bit is a match: with method 3, an
        // item whose gain method is 2 passes, since 2 & 3 = 2.
        return _equipments.Where(e => ((int)e.GainMethod & (int)method) > 0 && (type == EquipmentType.All || e.Type == type)).ToArray();
    }

    public static Kingdom[] GetAllKingdoms() { return _kingdoms.ToArray(); }

    public static Kingdom[] GetAllActiveKingdoms() { return _kingdoms.Where(k => k.Status != KingdomStatus.Extinct).ToArray(); }

    public static Kingdom GetKingdomById(short id) { return _kingdoms.FirstOrDefault(k => k.Id == id); }

    public static City[] GetAllCities() { return _cities.ToArray(); }

    public static City GetCityById(short id) { return _cities.FirstOrDefault(c => c.Id == id); }

    public static General[] GetAllGenerals() { return _generals.ToArray(); }

    public static General[] GetActiveGenerals() { return _generals.Where(g => g.Status != GeneralStatus.Dead).ToArray(); }

    public static General[] GetEmployedGenerals() { return _generals.Where(g => g.Status == GeneralStatus.Employed).ToArray(); }

    public static General GetGeneralById(short id) { return _generals.FirstOrDefault(g => g.Id == id); }

    public static void AddGeneral(General general)
    {
        if (!_generals.Contains(general)) _generals.Add(general);
    }

    public static GamePlay GetGamePlay() { return _gamePlay; }

    /// <summary>Loads the scenario's kingdoms, cities and generals afresh and opens a new game on it.</summary>
    public static void StartGamePlay(GameScenario scenario, Difficulty difficulty)
    {
        // The difficulty is set first because StartPlay is given GameDifficulty.Current. Equipment
        // is read again so that a new game starts from the file's equipment. For scenario 3 this
        // reads Kingdom3, City3 and General3.
        GameDifficulty.Current = difficulty;
        _equipments = ReadRows("Equipment").Select(r => new Equipment(r)).ToList();
        _kingdoms = ReadRows("Kingdom" + scenario.Id).Select(r => new Kingdom(r)).ToList();
        _cities = ReadRows("City" + scenario.Id).Select(r => new City(r)).ToList();
        _generalRows = ReadRows("General" + scenario.Id).ToDictionary(r => short.Parse(r[0]));
        _generals = _generalRows.Values.Select(r => new General(r)).ToList();
        _gamePlay = GamePlayLogic.StartPlay(scenario, GameDifficulty.Current);
        // GamePlay gets the same list object, so a kingdom added through either one shows in both.
        _gamePlay.Kingdoms = _kingdoms;
    }

    /// <summary>Starts scenario scenarioId straight away with the player on kingdom kingdomId.</summary>
    public static void StartDemoGamePlay(short scenarioId, short kingdomId)
    {
        // When no scenarios are loaded yet, it loads them from Resources.
        if (_scenarios.Length == 0) InitGameData(false);
        StartGamePlay(GetScenarioById(scenarioId), GameDifficulty.Current);
        _gamePlay.NewGame(GetKingdomById(kingdomId));
    }

    public static string GetSaveFilePath(int index) { return Path.Combine(SAVE_PATH, "save" + index + ".sav"); }

    public static string GetSaveIndexFilePath(int index) { return Path.Combine(SAVE_PATH, "save" + index + ".txt"); }

    public static void SaveGamePlay(int index)
    {
        Directory.CreateDirectory(SAVE_PATH);
        // A regular save holds no battle.
        File.WriteAllText(GetSaveFilePath(index), Serialize(null));
        // For index 0 the line reads "1. <scenario> <year>年<month>月 <player kingdom>", and the
        // kingdom part is empty when there is no player kingdom.
        File.WriteAllText(GetSaveIndexFilePath(index), string.Format("{0}. {1} {2}年{3}月 {4}", index + 1,
            _gamePlay.ScenarioName, _gamePlay.Year, _gamePlay.Month,
            _gamePlay.PlayerKingdom == null ? string.Empty : _gamePlay.PlayerKingdom.Name));
    }

    public static void AutoSaveGamePlay() { SaveGamePlay(AUTO_SAVE_INDEX); }

    public static void LoadGamePlay(int index)
    {
        Restore(File.ReadAllText(GetSaveFilePath(index)));
        // The status is set after Restore and replaces the one read from the save.
        _gamePlay.Status = GamePlayStatus.LoadingGame;
    }

    public static bool HasBattleSave() { return File.Exists(Path.Combine(SAVE_PATH, BATTLE_SAVE)); }

    public static void SaveCurrentBattle(BattleData battle)
    {
        Directory.CreateDirectory(SAVE_PATH);
        // A battle save holds the whole world state plus the battle, so loading it also replaces
        // the game in play.
        File.WriteAllText(Path.Combine(SAVE_PATH, BATTLE_SAVE), Serialize(battle));
    }

    /// <summary>Restores the game the battle was saved in and returns the battle; the save is then removed.</summary>
    public static BattleData LoadCurrentBattle()
    {
        var path = Path.Combine(SAVE_PATH, BATTLE_SAVE);
        if (!File.Exists(path)) return null;
        var battle = Restore(File.ReadAllText(path));
        // The file is deleted only after Restore returns, so a battle save loads once; if Restore
        // throws, the file stays.
        File.Delete(path);
        return battle;
    }

    private static string Serialize(BattleData battle)
    {
        // The lists are written as one graph together with GamePlay, whose PlayerKingdom and
        // Kingdoms point into them; ReferenceHandler.Preserve writes a shared object once and
        // rebuilds it as one object on load.
        var data = new SaveData { Play = _gamePlay, Kingdoms = _kingdoms, Cities = _cities, Generals = _generals, Equipments = _equipments, Battle = battle };
        return JsonSerializer.Serialize(data, Options);
    }

    private static BattleData Restore(string json)
    {
        var data = JsonSerializer.Deserialize<SaveData>(json, Options);
        // Every store list is replaced by the loaded one; references held to the old lists no
        // longer match the store.
        _gamePlay = data.Play;
        _kingdoms = data.Kingdoms;
        _cities = data.Cities;
        _equipments = data.Equipments;
        _generals = data.Generals;
        GameDifficulty.Current = _gamePlay.Difficulty;
        // The fields that are not saved (start method, marks, comments) come back from the rows.
        _generalRows = ReadRows("General" + _gamePlay.ScenarioId).ToDictionary(r => short.Parse(r[0]));
        foreach (var g in _generals)
        {
            string[] row;
            // Populate runs only for generals whose id has a row in the scenario file, but Fix
            // runs on every loaded general.
            if (_generalRows.TryGetValue(g.Id, out row)) g.Populate(row);
            g.Fix();
        }
        return data.Battle;
    }

    /// <summary>
    /// Preserve keeps shared references; FieldsOnly swaps the default public-property contract for
    /// one built from fields.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
    {
        ReferenceHandler = ReferenceHandler.Preserve,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
    };

    /// <summary>Records are written by their own fields, as the serializable classes declare them.</summary>
    private static void FieldsOnly(JsonTypeInfo info)
    {
        // Only object contracts are changed; lists, dictionaries and primitives keep the default
        // handling.
        if (info.Kind != JsonTypeInfoKind.Object) return;
        info.Properties.Clear();
        // The walk goes from the type through each base class; DeclaredOnly picks each field up
        // once, at the class that declares it, and the "Type.field" name keeps fields with the
        // same name in base and derived classes apart.
        for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // NonSerialized fields are left out, so GamePlay._playSince is not saved: after a
                // load PlayTime starts timing anew while _playSeconds keeps the total. Delegate
                // fields are left out too.
                if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                var field = f;
                var p = info.CreateJsonPropertyInfo(f.FieldType, t.Name + "." + f.Name);
                // The property's getter and setter read and write the field by reflection, private
                // ones included.
                p.Get = o => field.GetValue(o);
                p.Set = (o, v) => field.SetValue(o, v);
                info.Properties.Add(p);
            }
        }
        var type = info.Type;
        // No constructor runs for a loaded object, so classes that have only a string[]
        // constructor can still be built, and constructor defaults such as GamePlay's empty lists
        // are not applied; every field takes its value from the save.
        if (!type.IsValueType) info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(type);
    }
}
}
