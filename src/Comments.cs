/*
 * Shows a floating text tip at a given local position with a scale-in animation, and removes it
 * when the left mouse button is released anywhere.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 注释或提示的表示器。
/// </summary>
public class Comments : MonoBehaviour
{
    /// <summary>
    /// 每帧更新时被执行。
    /// </summary>
    void Update()
    {
        // A tip spawned on pointer down therefore lasts only until that same press ends.
        if (Input.GetMouseButtonUp(0))
        {
            DestroyObject(gameObject);
        }
    }

    /// <summary>
    /// 生成注释或提示。
    /// </summary>
    /// <param name="position">注释的位置。</param>
    /// <param name="message">注释的信息。</param>
    public void Spawn(Vector3 position, string message)
    {
        transform.localPosition = position;
        transform.Find("Text").GetComponent<Text>().text = message;
        iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.3f);
    }
}
