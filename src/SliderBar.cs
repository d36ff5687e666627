/*
 * A whole-number slider with a value label and minus/plus buttons (children "Minus", "Plus" and
 * "Value"). CurrentValue reads and writes the Slider on this object, clamped to MinValue and
 * MaxValue; the buttons move it by Step and the label follows the value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderBar : MonoBehaviour
{
    public int Step = 1;

    private Slider _slider;
    private Text _value;

    void Awake()
    {
        _init();
        transform.Find("Minus").GetComponent<Button>().onClick.AddListener(() => CurrentValue -= Step);
        transform.Find("Plus").GetComponent<Button>().onClick.AddListener(() => CurrentValue += Step);
        _slider.onValueChanged.AddListener((v) => _value.text = CurrentValue.ToString());
    }

    private void _init()
    {
        if (_slider == null)
        {
            _slider = GetComponent<Slider>();
            _slider.wholeNumbers = true;
            // A new bar counts in percent, as the volume setting does, until a caller sets
            // MaxValue.
            _slider.maxValue = 100;
            _value = transform.Find("Value").GetComponent<Text>();
        }
    }

    public int MinValue
    {
        get { _init(); return (int)_slider.minValue; }
        set { _init(); _slider.minValue = value; }
    }

    public int MaxValue
    {
        get { _init(); return (int)_slider.maxValue; }
        set { _init(); _slider.maxValue = value; }
    }

    public int CurrentValue
    {
        get { _init(); return (int)_slider.value; }
        set
        {
            _init();
            _slider.value = Mathf.Clamp(value, _slider.minValue, _slider.maxValue);
            _value.text = CurrentValue.ToString();
        }
    }
}
