/*
 * Shows a detail sheet for one commander out of a list, with portrait, a stat polygon, rank,
 * affiliation, army, equipment, skills, career record and a comment. LoadGenerals copies the list
 * and picks the starting index. DisplayGeneral then rewrites every field from the general at
 * _currentIndex. Prev and Next move that index with wrap-around and redraw. Right-click or the
 * close button destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using System.Collections.Generic;
using Game;
using Game.Data;
using Game.Logic;

/// <summary>
/// 武将面板表示器。
/// </summary>
public class GeneralPanel : MonoBehaviour
{
    /// <summary>
    /// 武将列表。
    /// </summary>
    private List<General> _generalList;

    /// <summary>
    /// 当前显示的武将索引。
    /// </summary>
    private int _currentIndex;

    /// <summary>
    /// 关闭按钮。
    /// </summary>
    private Button _close;

    /// <summary>
    /// 上一个按钮。
    /// </summary>
    private Button _prev;

    /// <summary>
    /// 下一个按钮。
    /// </summary>
    private Button _next;

    /// <summary>
    /// 初始化后执行。
    /// </summary>
    void Awake()
    {
        _generalList = new List<General>();
        _currentIndex = 0;

        _close = transform.Find("Close").GetComponent<Button>();
        _prev = transform.Find("Prev").GetComponent<Button>();
        _next = transform.Find("Next").GetComponent<Button>();
        _close.onClick.AddListener(Close);
        _prev.onClick.AddListener(Prev);
        _next.onClick.AddListener(Next);
    }

    /// <summary>
    /// 每次更新时被执行。
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            Close();
        }
    }

    /// <summary>
    /// 读取武将。
    /// </summary>
    /// <param name="generals">武将列表。</param>
    /// <param name="current">当前显示的武将。</param>
    public void LoadGenerals(General[] generals, General current = null)
    {
        iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.3f);

        _generalList.Clear();
        _generalList.AddRange(generals);
        // generals must be non-empty and current, if given, must be one of its elements, otherwise
        // DisplayGeneral's indexing fails; with no current, the first general is shown.
        _currentIndex = current == null ? 0 : _generalList.IndexOf(current);
        // With a single general there is nothing to cycle to, so both arrows are hidden.
        _prev.gameObject.SetActive(_generalList.Count > 1);
        _next.gameObject.SetActive(_generalList.Count > 1);

        DisplayGeneral();
    }

    /// <summary>
    /// 显示武将。
    /// </summary>
    private void DisplayGeneral()
    {
        // Kingdom and city may be null; they are then shown as -- below.
        General currentGeneral = _generalList[_currentIndex];
        Kingdom currentKingdom = currentGeneral.GetKingdom();
        City currentCity = currentGeneral.GetCity();

        transform.Find("Face/Image").GetComponent<Image>().sprite = GameUI.GetGeneralImage(currentGeneral);
        transform.Find("Name").GetComponent<Text>().text = currentGeneral.Name;

        UIPolygon polygon = transform.Find("Properties/Matrix").GetComponent<UIPolygon>();
        // Each stat is divided by GameParams.GENERAL_MAX_PROPERTY_HIGH1, so a stat equal to that
        // constant reaches the polygon's full radius and half of it reaches half. Vertices 0 and 4
        // both take stamina, so the outline's first and last points agree. The polygon uses
        // current stamina, while the text below shows Stamina.
        polygon.VerticesDistances[0] = polygon.VerticesDistances[4] = currentGeneral.CurrentStamina / (float)GameParams.GENERAL_MAX_PROPERTY_HIGH1;
        polygon.VerticesDistances[1] = currentGeneral.Morality / (float)GameParams.GENERAL_MAX_PROPERTY_HIGH1;
        polygon.VerticesDistances[2] = currentGeneral.Intelligence / (float)GameParams.GENERAL_MAX_PROPERTY_HIGH1;
        polygon.VerticesDistances[3] = currentGeneral.Force / (float)GameParams.GENERAL_MAX_PROPERTY_HIGH1;
        // Marks the mesh for rebuild, since writing into VerticesDistances alone does not redraw
        // the polygon.
        polygon.SetVerticesDirty();

        Transform modalNode = transform.Find("Modal");
        modalNode.Find("Level/Amount").GetComponent<Text>().text = currentGeneral.Level.ToString();
        // Experience is shown in whole hundreds, so 250 displays as 2.
        modalNode.Find("Exp/Amount").GetComponent<Text>().text = (currentGeneral.Experience / 100).ToString();
        modalNode.Find("Name1/Text").GetComponent<Text>().text = currentGeneral.IsSuper ? "名将" : "普将";
        modalNode.Find("Name2/Text").GetComponent<Text>().text = currentGeneral.Form.GetDescription();

        Transform basicNode = transform.Find("Basic");
        basicNode.Find("Kingdom/Text").GetComponent<Text>().text = currentKingdom != null ? currentKingdom.Name : "--";
        basicNode.Find("City/Text").GetComponent<Text>().text = currentCity != null ? currentCity.Name : "--";
        string currentPosition = "武将";
        // The checks run from lowest to highest rank and each overwrites the last. A general who
        // is both a leader and a king is shown as 君主, and 皇帝 beats both.
        if (currentGeneral.IsLeader)
        {
            currentPosition = "太守";
        }

        if (currentGeneral.IsKing)
        {
            currentPosition = "君主";
        }

        if (currentGeneral.IsEmperor)
        {
            currentPosition = "皇帝";
        }

        basicNode.Find("Position/Text").GetComponent<Text>().text = currentPosition;

        Transform propertyNode = transform.Find("Property");
        propertyNode.Find("Stamina/Text").GetComponent<Text>().text = GameUI.FormatProperty(currentGeneral.Stamina);
        propertyNode.Find("Force/Text").GetComponent<Text>().text = GameUI.FormatProperty(currentGeneral.Force);
        propertyNode.Find("Intelligence/Text").GetComponent<Text>().text = GameUI.FormatProperty(currentGeneral.Intelligence);
        propertyNode.Find("Morality/Text").GetComponent<Text>().text = GameUI.FormatProperty(currentGeneral.Morality);

        Transform armyNode = transform.Find("Army");
        armyNode.Find("Type/Text").GetComponent<Text>().text = currentGeneral.ArmyType.GetDescription();
        armyNode.Find("Special/Text").GetComponent<Text>().text = "无";
        armyNode.Find("Amount/Text").GetComponent<Text>().text = currentGeneral.Army.ToString();
        armyNode.Find("Action/Text").GetComponent<Text>().text = currentGeneral.Activity.ToString();

        Transform equipNode = transform.Find("Equipment");
        equipNode.Find("Weapon").GetComponent<Image>().sprite = GameUI.GetEquipmentImage(currentGeneral.GetWeapon());
        equipNode.Find("Armor").GetComponent<Image>().sprite = GameUI.GetEquipmentImage(currentGeneral.GetArmor());

        Transform skillNode = transform.Find("Skill");
        Skill[] skillList = currentGeneral.Skills;
        // Loops over the fixed button children rather than the skills. Buttons beyond the skill
        // count are hidden, and skills beyond the button count are not shown.
        for (int i = 0; i < skillNode.childCount; i++)
        {
            Transform skillBtn = skillNode.GetChild(i);
            skillBtn.gameObject.SetActive(i < skillList.Length);
            if (i < skillList.Length)
            {
                Skill currentSkill = skillList[i];
                // The button stays visible but is disabled when SkillLogic says this general
                // cannot use the skill.
                skillBtn.GetComponent<Button>().interactable = SkillLogic.CanUseByGeneral(currentSkill, currentGeneral);
                skillBtn.Find("Text").GetComponent<Text>().text = currentSkill.Name;
                Color skillColor = Color.white;
                // Later checks override earlier ones, so colour precedence is special, then super,
                // then advanced, then white.
                if (currentSkill.IsAdvanced)
                {
                    skillColor = Color.cyan;
                }

                if (currentSkill.IsSuper)
                {
                    skillColor = Color.yellow;
                }

                if (currentSkill.IsSpecial)
                {
                    skillColor = Color.magenta;
                }

                skillBtn.Find("Text").GetComponent<Text>().color = skillColor;

                // currentSkill is declared inside the loop, so each trigger captures its own
                // skill. The tooltip appears on pointer down, offset 10 left and 20 up from the
                // button within the panel. Comments removes it on mouse release, so it stays only
                // while the button is held.
                AlleriaUnity.AddEventTrigger(skillBtn.gameObject, () =>
                {
                    GameUI.ShowComments(skillNode.localPosition + skillBtn.localPosition + Vector3.left * 10 + Vector3.up * 20, SkillLogic.GetFullDescription(currentSkill));
                }, UnityEngine.EventSystems.EventTriggerType.PointerDown);
            }
        }

        Transform careerNode = transform.Find("Career");
        careerNode.Find("ArmyKillByFight/Text").GetComponent<Text>().text = currentGeneral.Career.ArmyKillByFight.ToString();
        careerNode.Find("ArmyKillByStategy/Text").GetComponent<Text>().text = currentGeneral.Career.ArmyKillByStategy.ToString();
        careerNode.Find("GeneralKill/Text").GetComponent<Text>().text = currentGeneral.Career.GeneralKill.ToString();
        careerNode.Find("GeneralCapture/Text").GetComponent<Text>().text = currentGeneral.Career.GeneralCapture.ToString();
        careerNode.Find("FightWin/Text").GetComponent<Text>().text = currentGeneral.Career.FightWin.ToString();
        careerNode.Find("DuelWin/Text").GetComponent<Text>().text = currentGeneral.Career.DuelWin.ToString();
        careerNode.Find("BattleWin/Text").GetComponent<Text>().text = currentGeneral.Career.BattleWin.ToString();
        careerNode.Find("StrategySuccess/Text").GetComponent<Text>().text = currentGeneral.Career.StrategySuccess.ToString();
        careerNode.Find("Development/Text").GetComponent<Text>().text = currentGeneral.Career.Development.ToString();
        careerNode.Find("DiplomacySuccess/Text").GetComponent<Text>().text = currentGeneral.Career.DiplomacySuccess.ToString();

        // The comment box is hidden when the general has no comment text.
        transform.Find("Comments").gameObject.SetActive(!string.IsNullOrEmpty(currentGeneral.Comment));
        transform.Find("Comments/Text").GetComponent<Text>().text = currentGeneral.Comment;
    }

    /// <summary>
    /// 切换到上一个武将。
    /// </summary>
    void Prev()
    {
        _currentIndex--;
        // Wraps from the first general to the last; for example, index 0 in a list of 5 becomes 4.
        if (_currentIndex < 0)
        {
            _currentIndex = _generalList.Count - 1;
        }

        DisplayGeneral();
    }

    /// <summary>
    /// 切换到下一个武将。
    /// </summary>
    void Next()
    {
        _currentIndex++;
        // Wraps from the last general back to the first.
        if (_currentIndex >= _generalList.Count)
        {
            _currentIndex = 0;
        }

        DisplayGeneral();
    }

    /// <summary>
    /// 关闭武将面板。
    /// </summary>
    void Close()
    {
        DestroyObject(gameObject);
    }
}
