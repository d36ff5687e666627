/*
 * Lets the player pick a difficulty and a scenario, then starts a game play and fades to the
 * selection scene. The panel hides itself in Awake, so Start runs the first time the panel is
 * shown, and only then does it build the toggles and scenario buttons, once. A right click hides
 * the panel again and restores the title's back panel.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScenarioSelectController : MonoBehaviour
{
    private const string SCENARIO_PREFIX = "scenario";
    private Difficulty _currentDifficulty;

    public void Awake()
    {
        gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            Hide();
        }
    }

    private void Init()
    {
        var diffTransform = transform.Find("Difficulty");
        var playedDifficulty = GameInstance.PlayedDifficulty;

        _currentDifficulty = Difficulty.General;
        // Each child toggle maps to the difficulty numbered i + 1, so the first child is value 1;
        // General starts selected.
        for (var i = 0; i < diffTransform.childCount; i++)
        {
            var toggle = diffTransform.GetChild(i).GetComponent<Toggle>();
            var difficulty = (Difficulty)(i + 1);
            toggle.isOn = (difficulty == _currentDifficulty);
            toggle.onValueChanged.AddListener((result) =>
            {
                if (result)
                {
                    // Only a toggle turning on updates the choice, and the loop-local copy gives
                    // each listener its own value.
                    _currentDifficulty = difficulty;
                }
            });
        }



        var scenarios = GameData.GetAllScenarios();
        var startPos = new Vector2(0, 45);
        for (var i = 0; i < scenarios.Length; i++)
        {
            var scenario = scenarios[i];
            // Buttons start at y 45 and step down 50 units, so the third scenario sits at y -55.
            var buttonGameObj = AlleriaUnity.Instantiate<GameObject>("Title/btnSave", transform, new Vector2(startPos.x, startPos.y - 50 * i));
            buttonGameObj.name = SCENARIO_PREFIX + scenario.Id;
            buttonGameObj.GetComponent<Button>().interactable = scenario.Available;
            // All buttons share one handler, which tells them apart by the name set above.
            buttonGameObj.GetComponent<Button>().onClick.AddListener(Select);
            buttonGameObj.GetComponentInChildren<Text>().text = string.Format("{0}年 {1}", scenario.StartYear, scenario.LongName);
        }
    }

    private void Select()
    {
        // The clicked button is the event system's selected object, and its name suffix carries
        // the scenario id.
        var button = EventSystem.current.currentSelectedGameObject;
        var id = Int16.Parse(button.name.Substring(SCENARIO_PREFIX.Length));
        var scenario = GameData.GetScenarioById(id);
        AlleriaUnity.PlaySound(gameObject, "Common/ButtonEnter");
        GameData.StartGamePlay(scenario, _currentDifficulty);
        GameUI.FadeOut("Select");
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        transform.parent.Find("palBack").gameObject.SetActive(true);
    }

}
