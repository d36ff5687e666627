/*
 * Shows a centred notice with a title and content. Its confirm button destroys the notice. The
 * button is locked in Awake and unlocked by a delayed call that Show schedules with a delay
 * argument of 2, so the notice cannot be dismissed immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// 系统提示窗的控制器。
/// </summary>
public class NotificationController : MonoBehaviour
{
    /// <summary>
    /// 确认按钮。
    /// </summary>
    private Button confirm;

    /// <summary>
    /// 初始化被执行。
    /// </summary>
    void Awake()
    {
        confirm = transform.Find("Confirm").GetComponent<Button>();
        confirm.onClick.AddListener(() =>
        {
            DestroyObject(gameObject);
        });
        confirm.interactable = false;
    }

    /// <summary>
    /// 显示系统提示窗。
    /// </summary>
    /// <param name="title">标题。</param>
    /// <param name="content">内容。</param>
    public void Show(string title, string content)
    {
        AlleriaUnity.Invoke(this, () => { confirm.interactable = true; }, 2);

        transform.localPosition = Vector2.zero;
        transform.Find("Title").GetComponent<Text>().text = title;
        // A vertical bar marks a line break, so A|B shows on two lines.
        content = content.Replace("|", "\n");
        transform.Find("Content").GetComponent<Text>().text = content;
        iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.6f);
    }
}
