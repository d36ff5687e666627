/*
 * Drives a modal confirm dialog that can also collect text. Awake wires the Yes and No buttons and
 * hides the input field. A caller then uses Show for a yes/no question or Input for a text prompt;
 * each stores callbacks and plays an opening scale animation and a sound. While the dialog is
 * open, Update keeps Yes disabled if text is required but empty. Either button destroys the dialog
 * and then runs the stored callback, so each dialog instance handles a single answer.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

/// <summary>
/// 对话确认框表示器。
/// </summary>
public class ConfirmBoxController : MonoBehaviour
{
    /// <summary>
    /// 输入后的回调。
    /// </summary>
    private Action<string> _inputCallback;

    /// <summary>
    /// 确认后的回调。
    /// </summary>
    private Action _yesCallback;

    /// <summary>
    /// 取消后的回调。
    /// </summary>
    private Action _noCallback;

    /// <summary>
    /// 输入界面对象。
    /// </summary>
    private GameObject _input;

    /// <summary>
    /// 确认按钮组件。
    /// </summary>
    private Button _yesBtn;

    /// <summary>
    /// 取消按钮组件。
    /// </summary>
    private Button _noBtn;

    /// <summary>
    /// 获取输入文字。
    /// </summary>
    public string InputText
    {
        get
        {
            // Returns empty when the field is hidden, so callbacks of a plain yes/no box see no
            // leftover text.
            return _input.activeSelf ? _input.GetComponent<InputField>().text : string.Empty;
        }
    }

    /// <summary>
    /// 是否需要输入。
    /// </summary>
    public bool NeedInput
    {
        set
        {
            _input.SetActive(value);
        }
    }

    /// <summary>
    /// 设置输入框中的提示文字。
    /// </summary>
    public string Placeholder
    {
        set
        {
            transform.Find("Input/Placeholder").GetComponent<Text>().text = value;
        }
    }

    /// <summary>
    /// 是否必须输入文字才能确认。
    /// </summary>
    public bool MustInput
    {
        get;
        set;
    }

    /// <summary>
    /// 图片。
    /// </summary>
    public Sprite Image
    {
        get;
        set;
    }
    
    /// <summary>
    /// 初始化后执行。
    /// </summary>
    private void Awake()
    {
        _yesBtn = transform.Find("Yes").GetComponent<Button>();
        _noBtn = transform.Find("No").GetComponent<Button>();
        
        _yesBtn.onClick.AddListener(_yes);
        _noBtn.onClick.AddListener(_no);

        _input = transform.Find("Input").gameObject;
        // Starts in yes/no mode; Input turns the field back on.
        NeedInput = false;
    }

    /// <summary>
    /// 每次更新执行。
    /// </summary>
    void Update ()
    {
        // Checked every frame, so Yes becomes enabled as soon as the first character is typed and
        // disabled again if the text is cleared.
        if (MustInput && _input.activeSelf)
        {
            _yesBtn.interactable = !string.IsNullOrEmpty(InputText);
        }
        else
        {
            _yesBtn.interactable = true;
        }
    }

    /// <summary>
    /// 显示对话确认框。
    /// </summary>
    /// <param name="message">对话信息。</param>
    /// <param name="yesCallback">确认后的回调。</param>
    /// <param name="noCallback">取消后的回调。</param>
    public void Show(string message, Action yesCallback, Action noCallback = null)
    {
        transform.Find("Message").GetComponent<Text>().text = message;
        // Without an assigned Image, the sprite already on the Image child is kept.
        if (Image != null)
        {
            transform.Find("Image").GetComponent<Image>().sprite = Image;
        }

        _yesCallback = yesCallback;
        _noCallback = noCallback;

        iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.6f);
        AlleriaUnity.PlaySound(gameObject, "Common/ButtonEnter");
    }

    /// <summary>
    /// 显示输入对话确认框。
    /// </summary>
    /// <param name="message">对话信息。</param>
    /// <param name="inputCallback">输入后的回调。</param>
    public void Input(string message, Action<string> inputCallback)
    {
        transform.Find("Message").GetComponent<Text>().text = message;

        _inputCallback = inputCallback;

        NeedInput = true;
        // Input always requires non-empty text before Yes can be pressed.
        MustInput = true;

        iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.6f);
        AlleriaUnity.PlaySound(gameObject, "Common/ButtonEnter");
    }

    /// <summary>
    /// 选择确认。
    /// </summary>
    private void _yes()
    {
        // Object destruction is deferred to the end of the frame, so the input field can still be
        // read when the callbacks below run.
        DestroyObject(gameObject);

        if (_yesCallback != null)
        {
            _yesCallback();
        }

        // If both callbacks were set, both run, the yes callback first.
        if (_inputCallback != null)
        {
            _inputCallback(InputText);
        }
    }

    /// <summary>
    /// 选择取消。
    /// </summary>
    private void _no()
    {
        DestroyObject(gameObject);

        if (_noCallback != null)
        {
            _noCallback();
        }
    }
}
