/*
 * The battle map. Every army stands as a button under Armies, named by its general's id, kept in
 * step with the battle each frame. Selectable cells are buttons under Tiles named by their
 * coordinates ("Tiles/Tile_12_5"): reachable cells when moving, cells to redeploy to, or the
 * range of a strategy. Clicking an army selects it, or takes it as the target when it is marked
 * for an attack or a strategy. A move walks the army along its path one cell at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class BattleFieldController : MonoBehaviour
{
    private const float STEP_TIME = 0.1f;

    private Transform _armies;
    private Transform _tiles;

    /// <summary>
    /// Armies whose button already has its click handler.
    /// </summary>
    private readonly HashSet<BattleArmy> _placedArmies = new HashSet<BattleArmy>();

    /// <summary>
    /// The cell the player picked for the selected army's move, moved to once the move is confirmed.
    /// </summary>
    private PathSpot _selectedSpot;

    public bool IsArmyMoving { get; private set; }

    private void Awake()
    {
        _armies = transform.Find("Armies");
        _tiles = transform.Find("Tiles");
    }

    private void Update()
    {
        if (BattleLogic.Current == null) return;
        foreach (var army in BattleLogic.Current.AllArmies) PlaceArmy(army);
    }

    /// <summary>
    /// Nothing is drawn here, so the view is at once where it should be.
    /// </summary>
    public void CenterView(Point position, bool forceCenter = true, Action callback = null)
    {
        if (callback != null) callback();
    }

    public void PlaceArmy(BattleArmy army)
    {
        var item = _armies.Find("Army_" + army.General.Data.Id);
        item.gameObject.SetActive(army.Status == BattleArmyStatus.Active);
        item.localPosition = BattleFieldLogic.GetBattleFieldPosition(army.Location);
        item.GetComponent<Text>().text = string.Format("{0}{1} {2}兵 {3}({4},{5})", army.IsLeader ? "★" : string.Empty,
            army.General.Data.Name, army.General.Army, army.Corps.Side == BattleLogic.Current.PlayerSide ? "我军" : "敌军",
            army.Location.X, army.Location.Y);
        if (_placedArmies.Add(army))
        {
            item.GetComponent<Button>().onClick.AddListener(() => _clickArmy(army));
        }
    }

    private void _clickArmy(BattleArmy army)
    {
        if (IsArmyMoving) return;
        // A marked army is a target offered for the attack or strategy being given.
        if (army.Marked)
        {
            BattleInstance.ShowCommandConfirm(army);
            return;
        }
        BattleInstance.SelectBattleArmy(army);
        var battle = BattleLogic.Current;
        if (battle.Stage == BattleStage.Deployment && army.Corps.Side == battle.PlayerSide)
        {
            // Deployment: the army may stand on any free cell near its leader.
            var points = BattleFieldLogic.GetRangePoints(army.Corps.Leader.Location, 2).Where(p => BattleFieldLogic.GetArmyByPoint(p) == null).ToArray();
            PlaceSelectTileButtons(points, p =>
            {
                army.Location = p;
                PlaceArmy(army);
                ClearSelectTileButtons();
            });
        }
    }

    public void ClearSelectTileButtons()
    {
        foreach (Transform child in _tiles) child.gameObject.SetActive(false);
    }

    /// <summary>
    /// Without a callback the cells only show a range, and a click on them does nothing.
    /// </summary>
    public void PlaceSelectTileButtons(Point[] points, Action<Point> callback = null)
    {
        ClearSelectTileButtons();
        foreach (var point in points)
        {
            var p = point;
            var tile = _tiles.Find(string.Format("Tile_{0}_{1}", p.X, p.Y));
            tile.gameObject.SetActive(true);
            tile.localPosition = BattleFieldLogic.GetBattleFieldPosition(p);
            var button = tile.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            if (callback != null) button.onClick.AddListener(() => callback(p));
        }
    }

    /// <summary>
    /// Offers the free cells the army can reach with its action points; false when there is none.
    /// </summary>
    public bool ShowPathForCurrentArmy(BattleArmy army)
    {
        var spots = BattleFieldLogic.FindPathForRange(army, true, BattleFieldLogic.FindPathOption.NeverIgnoreArmy)
            .Where(s => BattleFieldLogic.GetArmyByPoint(s.SpotPoint) == null).ToArray();
        PlaceSelectTileButtons(spots.Select(s => s.SpotPoint).ToArray(), p =>
        {
            _selectedSpot = spots.First(s => s.SpotPoint == p);
            BattleInstance.ShowCommandConfirm();
        });
        return spots.Length > 0;
    }

    /// <summary>
    /// Moves the selected army to the given spot, or to the one the player picked when it is null.
    /// </summary>
    public void StartMoveArmy(PathSpot destination, Action callback)
    {
        ClearSelectTileButtons();
        StartCoroutine(_move(BattleLogic.GetSelectedBattleArmy(), destination ?? _selectedSpot, callback));
    }

    private IEnumerator _move(BattleArmy army, PathSpot spot, Action callback)
    {
        IsArmyMoving = true;
        var steps = new List<Point>();
        for (var s = spot; s != null; s = s.ParentPathSpot) steps.Insert(0, s.SpotPoint);
        var previous = army.Location;
        foreach (var step in steps)
        {
            army.Location = step;
            PlaceArmy(army);
            yield return new WaitForSeconds(STEP_TIME);
        }
        army.SpendActionPoint(spot.Cost);
        SkillLogic.ApplyBattleArmySkillAfterMove(army, previous);
        IsArmyMoving = false;
        if (callback != null) callback();
    }
}
