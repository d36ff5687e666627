/*
 * The player's order panel in the map scene. ShowOrder lists the orders of the chosen city as
 * buttons under "Orders" (an order with sub-orders opens them, "Back" goes up a level). Picking a
 * leaf order makes a Command, runs CommandLogic.Init and walks the order's CommandSteps: NextStep
 * opens the picker that each step needs (cities on the map, generals, resources, equipment, a
 * kingdom, an adventure choice), stores the pick on TargetCommand and moves on; the confirmation,
 * processing and result steps go through the ResultController, whose OK calls NextStep again. A
 * GameException from CommandLogic refuses the command with its message in the help bar; cancelling
 * any picker drops the command and shows the orders again. Past the last step the turn goes back to
 * Main.PlayMyTurn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class DominationController : MonoBehaviour
{
    /// <summary>
    /// Order buttons are reused children of Orders, named by this prefix and the order id; for
    /// example, order 12 is Orders/Order12.
    /// </summary>
    private const string ORDER_PREFIX = "Order";

    private Main _main;
    /// <summary>
    /// These three controllers are looked up lazily by _findControllers rather than in Awake. They
    /// stay null until ShowOrder or Hide has run once.
    /// </summary>
    private ResultController _result;
    private CitiesController _cities;
    private GeneralSelectController _generalSelect;
    private KingdomSelectController _kingdomSelect;
    private EquipmentSelectController _equipmentSelect;
    private EquipmentExchangeController _equipmentExchange;

    private Transform _orders;
    private Transform _resources;
    private Transform _adventure;

    /// <summary>
    /// The city whose orders are shown. _selectOrder builds each Command from it, and the
    /// SelectOrder step reopens its orders.
    /// </summary>
    private City _city;

    /// <summary>
    /// Command being given; null while the order list shows.
    /// </summary>
    public Command TargetCommand { get; private set; }

    /// <summary>
    /// Orders are taken only while enabled, that is during the player's own turn.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// True while a step waits for a city clicked on the map.
    /// </summary>
    public bool SelectingCity { get; private set; }

    /// <summary>
    /// Each AdventureChoice value, None included, needs a child of the same name under Adventure,
    /// or Find returns null here.
    /// </summary>
    void Awake()
    {
        _main = GetComponentInParent<Main>();
        _orders = transform.Find("Orders");
        _resources = transform.Find("Resources");
        _adventure = transform.Find("Adventure");
        _kingdomSelect = transform.Find("KingdomSelect").GetComponent<KingdomSelectController>();
        _equipmentSelect = transform.Find("EquipmentSelect").GetComponent<EquipmentSelectController>();
        _equipmentExchange = transform.Find("EquipmentExchange").GetComponent<EquipmentExchangeController>();
        // Both pickers start hidden. _closePickers hides the kingdom and equipment pickers only
        // when they are active.
        _equipmentExchange.gameObject.SetActive(false);
        _kingdomSelect.gameObject.SetActive(false);

        _resources.Find("Confirm").GetComponent<Button>().onClick.AddListener(_confirmResources);
        _resources.Find("Cancel").GetComponent<Button>().onClick.AddListener(_cancel);
        _resources.gameObject.SetActive(false);
        foreach (AdventureChoice choice in Enum.GetValues(typeof(AdventureChoice)))
        {
            // The copy gives each button handler its own choice value.
            var adventureChoice = choice;
            _adventure.Find(choice.ToString()).GetComponent<Button>().onClick.AddListener(() => _chooseAdventure(adventureChoice));
        }
        _adventure.gameObject.SetActive(false);
    }

    private void _findControllers()
    {
        // The check on _result alone guards all three lookups. The true flag lets
        // GetComponentInChildren find controllers on inactive objects too.
        if (_result == null)
        {
            _result = _main.GetComponentInChildren<ResultController>(true);
            _cities = _main.GetComponentInChildren<CitiesController>(true);
            _generalSelect = _main.transform.Find("imgGeneralSelect").GetComponent<GeneralSelectController>();
        }
    }

    /// <summary>
    /// 显示城市的命令
    /// </summary>
    public void ShowOrder(City city)
    {
        _findControllers();
        _city = city;
        // Clearing the command lets _selectOrder take a new order. It also lets CitiesController
        // pass map clicks to Main.SelectCity again.
        TargetCommand = null;
        gameObject.SetActive(true);
        _showOrders(0);
        _main.UpdateHelp();
    }

    public void Hide()
    {
        _findControllers();
        _closePickers();
        TargetCommand = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A parentId of 0 lists the top level; any other value lists that order's sub-orders.
    /// </summary>
    private void _showOrders(short parentId)
    {
        _orders.gameObject.SetActive(true);
        foreach (Transform child in _orders)
        {
            child.gameObject.SetActive(false);
        }

        // An order whose Id equals the listed parent is left out, so it never shows as its own
        // child. For example, at the top level an order with Id 0 and ParentID 0 is skipped.
        var orders = GameData.GetAllOrders().Where(o => o.ParentID == parentId && o.Id != parentId).ToArray();
        for (int i = 0; i < orders.Length; i++)
        {
            var order = orders[i];
            var button = _orders.Find(ORDER_PREFIX + order.Id);
            button.gameObject.SetActive(true);
            // A cost is shown in parentheses only when it is above zero; for example, an order
            // needing 2 reads Name(2).
            button.GetComponent<Text>().text = order.NeedCommand > 0 ? order.Name + "(" + order.NeedCommand + ")" : order.Name;
            // The button is disabled when the game play has fewer commands left than the order
            // needs. For example, with 1 left, an order needing 2 cannot be clicked.
            button.GetComponent<Button>().interactable = _gamePlayCommands() >= order.NeedCommand;
            // Buttons are reused across calls, so old handlers are removed first. Otherwise one
            // click would fire every handler added on earlier visits.
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            button.GetComponent<Button>().onClick.AddListener(() => _selectOrder(order));
        }

        // The back button leads from the sub-orders to their parent's level.
        var back = _orders.Find("Back");
        back.gameObject.SetActive(parentId != 0);
        var parent = GameData.GetAllOrders().FirstOrDefault(o => o.Id == parentId);
        back.GetComponent<Button>().onClick.RemoveAllListeners();
        // Back shows the level holding the current parent. For example, from the sub-orders of
        // order 3, whose ParentID is 1, it lists the children of 1. If the parent is not found, it
        // falls back to the top level.
        back.GetComponent<Button>().onClick.AddListener(() => _showOrders(parent == null ? (short)0 : parent.ParentID));
    }

    private int _gamePlayCommands()
    {
        return GameData.GetGamePlay().CommandCount;
    }

    private void _selectOrder(GameOrder order)
    {
        // Clicks are ignored outside the player's turn, and while a command is already being
        // given.
        if (!Enabled || TargetCommand != null)
        {
            return;
        }

        // An order with sub-orders only opens their list and makes no command. It uses the same
        // self-exclusion rule as _showOrders.
        if (GameData.GetAllOrders().Any(o => o.ParentID == order.Id && o.Id != order.Id))
        {
            _showOrders(order.Id);
            return;
        }

        var command = new Command(_city, order);
        try
        {
            // If Init refuses with a GameException, no command is kept and the order list stays
            // open, with the reason in the help bar.
            command.Init();
        }
        catch (GameException e)
        {
            _main.UpdateHelp(GameUI.FormatTextToRich(e.Message));
            return;
        }

        // The command must be stored before NextStep, because NextStep does nothing while
        // TargetCommand is null.
        TargetCommand = command;
        _orders.gameObject.SetActive(false);
        NextStep(1);
    }

    /// <summary>
    /// 命令进入下一个(或后退若干个)步骤
    /// </summary>
    public void NextStep(int step)
    {
        // The argument is relative: it is added to CurrentStepIndex, so a negative value goes back
        // that many steps.
        var command = TargetCommand;
        if (command == null)
        {
            return;
        }

        // Pickers are closed first, so the previous step's picker never stays open under the next
        // one.
        _closePickers();
        command.CurrentStepIndex += step;
        var current = command.CurrentStep;
        switch (current)
        {
            case CommandStep.None:
                // This ends the command: the panel hides and the player's turn continues in Main.
                _finish();
                break;
            case CommandStep.SelectOrder:
                // This reopens the top-level orders of the same city and drops the command,
                // because ShowOrder clears TargetCommand.
                ShowOrder(_city);
                break;
            case CommandStep.SelectSelfCity:
            case CommandStep.SelectSelfConnectedCity:
            case CommandStep.SelectSelfCityWithoutSelf:
            case CommandStep.SelectOtherCity:
            case CommandStep.SelectAttackableCity:
            case CommandStep.SelectOtherKingdomCity:
            case CommandStep.SelectOtherKingdomConnectedCity:
                // All city steps share one picker, and _selectCity chooses the candidate cities
                // from the step kind.
                _selectCity(current);
                break;
            case CommandStep.SelectSelfGeneral:
                // In single mode, at most one general can be picked, and only the first element of
                // the returned array is kept.
                _selectGenerals(command.CurrentCity.GetGenerals(), command.NeedGeneralFilter, GeneralSelectMode.Single, 1,
                    g => command.CurrentGeneral = g[0]);
                break;
            case CommandStep.SelectSelfGenerals:
                _selectGenerals(command.CurrentCity.GetGenerals(), command.NeedGeneralFilter, GeneralSelectMode.Multiple,
                    CoreMethod.Battle_CorpsMaxGenerals(false), g => command.TargetGenerals = g);
                break;
            case CommandStep.SelectSelfGeneralWithArmy:
                // Only generals with Army above zero are offered.
                _selectGenerals(command.CurrentCity.GetGenerals().Where(g => g.Army > 0).ToArray(), command.NeedGeneralFilter,
                    GeneralSelectMode.Multiple, CoreMethod.Battle_CorpsMaxGenerals(false), g => command.TargetGenerals = g);
                break;
            case CommandStep.SelectSelfLeaderForArmy:
                // The leader comes from the generals picked in an earlier step. When none were
                // stored, it comes from all generals of the city.
                _selectGenerals(command.TargetGenerals ?? command.CurrentCity.GetGenerals(), GeneralFilter.All,
                    GeneralSelectMode.Single, 1, g => command.CurrentGeneral = g[0]);
                break;
            case CommandStep.SelectSelfOtherGeneral:
                // The current general is left out, so a general cannot be paired with itself.
                _selectGenerals(command.CurrentCity.GetGenerals().Where(g => g != command.CurrentGeneral).ToArray(), GeneralFilter.All,
                    GeneralSelectMode.Single, 1, g => command.TargetGeneral = g[0]);
                break;
            case CommandStep.SelectOtherGeneral:
                // This reads TargetCity, so an earlier city step must already have set it.
                _selectGenerals(command.TargetCity.GetGenerals(), GeneralFilter.All, GeneralSelectMode.Single, 1,
                    g => command.TargetGeneral = g[0]);
                break;
            case CommandStep.SelectGoldFood:
            case CommandStep.SelectGold:
            case CommandStep.SelectFood:
            case CommandStep.SelectTreasure:
            case CommandStep.SelectGoldFoodTreasure:
            case CommandStep.SelectRecruiment:
                _selectResources(current);
                break;
            case CommandStep.SelectEquipment:
                // The handler is replaced each time, so it writes to this command. It hides the
                // picker, looks up the equipment by id and moves one step on.
                _equipmentSelect.SelectEquipment = id =>
                {
                    _equipmentSelect.Hide();
                    command.TargetEquipment = GameData.GetEquipmentById(id);
                    NextStep(1);
                };
                _equipmentSelect.Show(EquipmentGainMethod.CityShop, command.TargetEquipmentType, command.CurrentCity, command.CurrentGeneral);
                // Clicking the help bar cancels the purchase and drops the command.
                _main.UpdateHelp("请选择购买的装备(点此取消)", _cancel);
                break;
            case CommandStep.ExchangeEquipment:
                _equipmentExchange.Show(command.CurrentGeneral, command.TargetGeneral, mode =>
                {
                    command.ExchangeEquipment = mode;
                    NextStep(1);
                });
                break;
            case CommandStep.SelectKingdom:
                _kingdomSelect.ShowForDiplomacy();
                _main.UpdateHelp("请选择同盟的势力(点此取消)", _cancel);
                break;
            case CommandStep.Adventure:
                // Cancel drops the command; OK on the ResultController moves the command on.
                _result.ShowCommandConfirm(command, _cancel);
                break;
            case CommandStep.StartDuel:
                _startDuel();
                break;
            case CommandStep.SelectHandleResult:
                // Search and alliance wait here with an offer (Performed is false again): OK
                // takes it up in the next step, cancel drops it, the points being spent. Any
                // other find is settled at once.
                if (!command.Performed && (command.Result is GeneralResource || command.Result is CityResource))
                {
                    _result.ShowCommandConfirm(command, () =>
                    {
                        _result.Hide();
                        _finish();
                    });
                }
                else
                {
                    _perform();
                    NextStep(1);
                }
                break;
            case CommandStep.SelectStartBattle:
                var battle = command.Result as Battle;
                if (battle != null)
                {
                    // An empty city is taken at once; any other target was made a battle by
                    // Perform, fought in the battle scene.
                    BattleLogic.FinalizeBattle(battle);
                    NextStep(1);
                }
                else
                {
                    // The panel is hidden and the command closed before the battle scene opens, so
                    // no picker stays on screen.
                    Hide();
                    _main.ShowBattleScene();
                }
                break;
            case CommandStep.Confirmation:
                try
                {
                    // If Prepare refuses, the help bar keeps the refusal message, because
                    // _cancel(false) skips the help reset.
                    command.Prepare();
                }
                catch (GameException e)
                {
                    _main.UpdateHelp(GameUI.FormatTextToRich(e.Message));
                    _cancel(false);
                    return;
                }
                _result.ShowCommandConfirm(command, _cancel);
                break;
            case CommandStep.Processing:
                // The view appears only when Perform succeeded. On a refusal, _perform has already
                // shown the result view.
                if (_perform())
                {
                    _result.ShowCommandProcessing(command);
                }
                break;
            case CommandStep.Result:
                if (_perform())
                {
                    _result.ShowCommandResult(command);
                }
                break;
            case CommandStep.Save:
                // The save picker is opened on the current root UI. The command is dropped at
                // once, and saving happens later through the picker's callback with the chosen
                // slot.
                var save = AlleriaUnity.Instantiate<GameObject>("Title/palSave", GameUI.GetCurrentRootUI());
                save.GetComponent<SaveSelectController>().Show(SaveSelectController.Usage.Save, index => GameData.SaveGamePlay(index));
                _cancel();
                break;
            case CommandStep.Exit:
                // Answering no drops the command and shows the orders again.
                GameUI.ShowConfirmBox("是否回到标题画面?", () =>
                {
                    Hide();
                    _main.ShowTitleScene();
                }, _cancel);
                break;
            default:
                // A step with no picker of its own (the attorney's plan) keeps its defaults.
                NextStep(1);
                break;
        }
    }

    /// <summary>
    /// Performs the command; a refusal ends it with the message as its result.
    /// </summary>
    private bool _perform()
    {
        // On a refusal, the message becomes the result text and the index jumps to the last step.
        // For example, with 5 steps it is set to 4, so the result view's OK steps past the end.
        var command = TargetCommand;
        try
        {
            command.Perform();
            return true;
        }
        catch (GameException e)
        {
            command.ResultDescription = e.Message;
            command.CurrentStepIndex = command.Order.CommandSteps.Length - 1;
            _result.ShowCommandResult(command);
            return false;
        }
    }

    private void _finish()
    {
        Hide();
        _main.PlayMyTurn();
    }

    /// <summary>
    /// This parameterless overload can be handed to pickers as a plain Action. It always resets the
    /// help bar.
    /// </summary>
    private void _cancel()
    {
        _cancel(true);
    }

    /// <summary>
    /// Drops the command and shows the orders again.
    /// </summary>
    private void _cancel(bool resetHelp)
    {
        _closePickers();
        // The result view is hidden only when it is showing.
        if (_result.Showing)
        {
            _result.Hide();
        }

        TargetCommand = null;
        // After a cancel, the top level is shown, not the sub-list the order came from.
        _showOrders(0);
        if (resetHelp)
        {
            // The help bar gets null text and a click action that does nothing, in place of the
            // picker's cancel action.
            _main.UpdateHelp(null, () => { }, false);
        }
    }

    private void _closePickers()
    {
        // With this false, CitiesController stops sending map clicks to SelectTargetCity.
        SelectingCity = false;
        // This can run before _findControllers has set _cities, so the null check is needed here.
        if (_cities != null)
        {
            // Passing null marks every city marker as not selectable.
            _cities.SetSelectableCities(null);
        }

        if (_kingdomSelect.gameObject.activeSelf)
        {
            _kingdomSelect.Hide();
        }

        if (_equipmentSelect.gameObject.activeSelf)
        {
            _equipmentSelect.Hide();
        }

        _resources.gameObject.SetActive(false);
        _adventure.gameObject.SetActive(false);
    }

    private void _selectGenerals(General[] generals, GeneralFilter filter, GeneralSelectMode mode, int maxSelect, Action<General[]> select)
    {
        var order = TargetCommand.Order;
        _generalSelect.Filter = filter;
        // The general picker is sorted by the order's main property, in the order's direction.
        _generalSelect.OrderProperty = order.MajorProperty;
        _generalSelect.OrderDesc = order.MajorPropertyDesc;
        _main.UpdateHelp(string.Format("请选择执行<color=orange>{0}</color>的武将", order.Name));
        _generalSelect.ShowForSelect(generals, selected =>
        {
            // Choosing no general refuses the command.
            if (selected.Length == 0)
            {
                // The cancel runs before the error message is set, because _cancel resets the help
                // bar and would wipe the message.
                _cancel();
                _main.UpdateHelp("<color=red>没有选择任何武将!</color>");
                return;
            }

            select(selected);
            NextStep(1);
        }, mode, maxSelect, 1);
    }

    private void _selectCity(CommandStep step)
    {
        // Every candidate set is measured against the current city's kingdom. A KingdomId of 0 is
        // a city without a kingdom.
        var city = TargetCommand.CurrentCity;
        var connected = city.GetConnectedCities();
        IEnumerable<City> cities;
        switch (step)
        {
            case CommandStep.SelectSelfCity:
                cities = GameData.GetAllCities().Where(c => c.KingdomId == city.KingdomId);
                break;
            case CommandStep.SelectSelfConnectedCity:
                cities = connected.Where(c => c.KingdomId == city.KingdomId);
                break;
            case CommandStep.SelectSelfCityWithoutSelf:
                cities = GameData.GetAllCities().Where(c => c.KingdomId == city.KingdomId && c != city);
                break;
            case CommandStep.SelectAttackableCity:
                // Attackable cities are connected cities of any other kingdom, and neutral ones
                // count.
                cities = connected.Where(c => c.KingdomId != city.KingdomId);
                break;
            case CommandStep.SelectOtherKingdomCity:
                // Neutral cities are excluded here, unlike in the default case.
                cities = GameData.GetAllCities().Where(c => c.KingdomId != city.KingdomId && c.KingdomId != 0);
                break;
            case CommandStep.SelectOtherKingdomConnectedCity:
                cities = connected.Where(c => c.KingdomId != city.KingdomId && c.KingdomId != 0);
                break;
            default:
                // This default covers SelectOtherCity: any city anywhere that is not of the
                // current kingdom, neutral cities included.
                cities = GameData.GetAllCities().Where(c => c.KingdomId != city.KingdomId);
                break;
        }

        // The query is materialized once, so Count and the Contains checks in SetSelectableCities
        // do not run it again.
        var selectable = cities.ToList();
        if (selectable.Count == 0)
        {
            // If no city qualifies, the command is dropped at once. The error is written after
            // _cancel so the help reset does not wipe it.
            _cancel();
            _main.UpdateHelp("<color=red>没有可以选择的城市!</color>");
            return;
        }

        _cities.SetSelectableCities(selectable);
        // While this is true, CitiesController sends clicks on selectable markers here through
        // SelectTargetCity.
        SelectingCity = true;
        _main.UpdateHelp("请选择目标城市(点此取消)", _cancel);
    }

    /// <summary>
    /// 选择目标城市
    /// </summary>
    public void SelectTargetCity(City city)
    {
        TargetCommand.TargetCity = city;
        // NextStep closes the pickers first, which clears SelectingCity and the marked cities.
        NextStep(1);
    }

    /// <summary>
    /// Shows the sliders a resource step asks for, each up to what the city holds (for recruits,
    /// up to the number Init offered).
    /// </summary>
    private void _selectResources(CommandStep step)
    {
        var city = TargetCommand.CurrentCity;
        _resources.gameObject.SetActive(true);
        // Each bar shows only for step kinds that name it; SelectGoldFoodTreasure shows all three.
        // The maximum is what the city holds.
        _setResource("Gold", step == CommandStep.SelectGold || step == CommandStep.SelectGoldFood || step == CommandStep.SelectGoldFoodTreasure, city.Gold);
        _setResource("Food", step == CommandStep.SelectFood || step == CommandStep.SelectGoldFood || step == CommandStep.SelectGoldFoodTreasure, city.Food);
        _setResource("Treasure", step == CommandStep.SelectTreasure || step == CommandStep.SelectGoldFoodTreasure, city.Treasure);
        // The recruit bar is capped by the NeedArmy value the command already holds.
        _setResource("Army", step == CommandStep.SelectRecruiment, TargetCommand.NeedArmy);
        _main.UpdateHelp("请选择数量");
    }

    private void _setResource(string name, bool show, int max)
    {
        var bar = _resources.Find(name);
        bar.gameObject.SetActive(show);
        var slider = bar.GetComponent<SliderBar>();
        slider.MinValue = 0;
        // A negative maximum is clamped to 0, so the slider range becomes 0 to 0. Every bar starts
        // at 0.
        slider.MaxValue = Math.Max(max, 0);
        slider.CurrentValue = 0;
    }

    private int _getResource(string name)
    {
        var bar = _resources.Find(name);
        // Hidden bars count as 0. For example, a gold-only step leaves food and treasure at 0.
        return bar.gameObject.activeSelf ? bar.GetComponent<SliderBar>().CurrentValue : 0;
    }

    private void _confirmResources()
    {
        var command = TargetCommand;
        command.NeedGold = _getResource("Gold");
        command.NeedFood = _getResource("Food");
        command.NeedTreasure = _getResource("Treasure");
        // NeedArmy is overwritten only when its bar was shown. Otherwise it keeps its earlier
        // value.
        if (_resources.Find("Army").gameObject.activeSelf)
        {
            command.NeedArmy = _getResource("Army");
        }

        NextStep(1);
    }

    /// <summary>
    /// Duel of the adventure: the command's general against the stranger, in the Duel scene laid
    /// over this one; Main.SceneCallback then calls ShowAdventure with the winner.
    /// </summary>
    private void _startDuel()
    {
        var command = TargetCommand;
        // The duel is published through Duel.Current before the scene loads. Main is hidden and
        // handed to AddScene, which shows it again when the duel scene closes.
        Duel.Current = new Duel(command.CurrentGeneral, command.TargetGeneral);
        _main.gameObject.SetActive(false);
        AlleriaScene.AddScene("Duel", _main.gameObject);
    }

    /// <summary>
    /// 奇遇的单挑结束: 我方武将获胜后可以选择奇遇的结果
    /// </summary>
    public void ShowAdventure(General winner)
    {
        // A duel result arriving after the command was dropped is ignored.
        if (TargetCommand == null)
        {
            return;
        }

        // Only a win by the command's own general offers the choices. Any other winner records no
        // choice and moves on.
        if (winner == TargetCommand.CurrentGeneral)
        {
            _adventure.gameObject.SetActive(true);
            // The None button is relabeled as give up; the other buttons show the choice's
            // description.
            _adventure.Find(AdventureChoice.None.ToString()).GetComponent<Text>().text = "放弃";
            foreach (AdventureChoice choice in Enum.GetValues(typeof(AdventureChoice)))
            {
                if (choice != AdventureChoice.None)
                {
                    _adventure.Find(choice.ToString()).GetComponent<Text>().text = choice.GetDescription();
                }
            }

            _main.UpdateHelp(GameUI.FormatTextToRich(GameUI.Success(winner.Name) + "获胜,请选择奇遇的结果"));
        }
        else
        {
            Adventure.Choice(null, AdventureChoice.None, 0);
            NextStep(1);
        }
    }

    private void _chooseAdventure(AdventureChoice choice)
    {
        // Recalling a dead general brings back the first dead general of the player's kingdom.
        short relateId = 0;
        if (choice == AdventureChoice.RecallDeadGeneral)
        {
            // The search takes the first general in GameData.GetAllGenerals order whose status is
            // Dead, with no other condition. If there is none, relateId stays 0.
            var dead = GameData.GetAllGenerals().FirstOrDefault(g => g.Status == GeneralStatus.Dead);
            relateId = dead == null ? (short)0 : dead.Id;
        }

        Adventure.Choice(TargetCommand.CurrentGeneral, choice, relateId);
        // Recording the choice moves the command one step on, which hides the choices through
        // _closePickers.
        NextStep(1);
    }
}
