/*
 * Lists the current game tasks in a scrolling view, with image, name, related city, deadline and
 * start comment per row, each cloned from the first child of the content area. Awake hides that
 * template and makes Confirm destroy the panel. Show builds all rows at once and then resizes the
 * content area to fit them.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Data;

public class AllTasks : MonoBehaviour
{
    private Button _confirm;

    private Transform _content;
    private Transform _template;

    public AllTasks() { }

    private void Awake()
    {
        _content = transform.Find("ListView/Viewport/Content");
        _template = _content.GetChild(0);

        _confirm = transform.Find("Confirm").GetComponent<Button>();
        _confirm.onClick.AddListener(() =>
            {
                DestroyObject(gameObject);
            });
        _template.gameObject.SetActive(false);
    }

    public void Show()
    {
        GameUI.MoveIn(gameObject, Vector2.zero, Vector2.down);

        var startPoint = _template.localPosition;
        var templateSize = _template.GetComponent<RectTransform>().sizeDelta;
        GameTask[] tasks = GameData.GetGamePlay().Tasks.ToArray();
        for (int i = 0; i < tasks.Length; i++)
        {
            var task = tasks[i];
            var instance = Instantiate(_template, _content);
            // Rows are spaced by the template height plus 3 units: with a height of 60, row 2 sits
            // 126 below row 0.
            instance.localPosition = new Vector2(startPoint.x, startPoint.y - (templateSize.y + 3) * i);
            instance.transform.Find("Image").GetComponent<Image>().sprite = GameUI.GetTaskImage(task.Type);
            instance.Find("Name/Text").GetComponent<Text>().text = GameUI.FormatTextToRich(task.Name);
            // A RelatedCityId of 0 means no particular city and shows a fixed label instead of a
            // city name; the deadline does the same for YearMonth.INFINITE.
            instance.Find("City/Text").GetComponent<Text>().text = (task.RelatedCityId == 0 ? "任意" : GameData.GetCityById(task.RelatedCityId).Name);
            instance.Find("Time/Text").GetComponent<Text>().text = (task.EndTime == YearMonth.INFINITE ? "无限期" : task.EndTime.ToString());
            instance.Find("Comments").GetComponent<Text>().text = GameUI.FormatTextToRich(task.StartComment);
            instance.gameObject.SetActive(true);
        }

        var size = _content.GetComponent<RectTransform>().sizeDelta;
        // The content height covers every row and its gap, so 5 tasks at height 60 give 315 and
        // the scroll view can reach the last row.
        size.y = tasks.Length * (templateSize.y + 3);
        _content.GetComponent<RectTransform>().sizeDelta = size;
    }
}
