/*
 * Skill picker of the battle: lists the skills of one level as buttons under "List" with their
 * cost. A pick is taken only when the buyer can afford it, and canAfford(true) then pays; Cancel
 * closes the picker and hands on null, which the caller counts as no skill learned.
 */
using System;
using System.Linq;
using Game;
using Game.Data;
using UnityEngine;
using UnityEngine.UI;

public class SkillSelect : MonoBehaviour
{
    public enum SkillLevel { Normal, Advanced }

    private Transform _list;
    private Action<Skill> _selectSkill;
    private Func<bool, bool> _canAfford;

    void Awake()
    {
        _list = transform.Find("List");
        transform.Find("Cancel").GetComponent<Button>().onClick.AddListener(() => _select(null));
        gameObject.SetActive(false);
    }

    public void Show(SkillLevel level, int cost, Func<bool, bool> canAfford, Action<Skill> selectSkill)
    {
        _selectSkill = selectSkill;
        _canAfford = canAfford;
        gameObject.SetActive(true);
        transform.Find("Cost").GetComponent<Text>().text = string.Format("学习技能需要{0}两金", cost);

        var skills = GameData.GetAllSkills().Where(s => level == SkillLevel.Normal ? s.IsNormal : s.IsAdvanced).ToArray();
        foreach (Transform row in _list)
        {
            row.gameObject.SetActive(false);
        }

        for (int i = 0; i < skills.Length; i++)
        {
            var skill = skills[i];
            var row = _list.Find("Skill" + i);
            row.gameObject.SetActive(true);
            row.GetComponent<Text>().text = skill.Name;
            var button = row.GetComponent<Button>();
            button.interactable = canAfford(false);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // canAfford(true) pays the cost, so affordability is asked first.
                if (_canAfford(false))
                {
                    _canAfford(true);
                    _select(skill);
                }
            });
        }
    }

    private void _select(Skill skill)
    {
        gameObject.SetActive(false);
        if (_selectSkill != null)
        {
            _selectSkill(skill);
        }
    }
}
