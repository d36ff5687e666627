/*
 * Cycles an Image component's sprite through frames while shown. Show activates the object and
 * starts the cycle, and Hide or OnDisable stops it. Update picks the frame from elapsed game time
 * instead of counting frames, so the pace follows FramesPerSecond at any render rate.
 */
using UnityEngine;
using UnityEngine.UI;

public class Animation : MonoBehaviour
{
    #region Fields
    private int _index;
    private bool _animating;
    public Sprite[] frames;
    public float FramesPerSecond = 10f;
    #endregion Fields

    public void Awake()
    {
        _index = 0;
        _animating = false;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (_animating && frames != null && frames.Length > 0)
        {
            // keep animation independent with the time
            int index = (int)(Time.time * FramesPerSecond) % frames.Length;
            if (_index != index)//let's only update if the animation really needs update
            {
                _index = index;
                transform.GetComponent<Image>().sprite = frames[_index];
            }
        }
    }

    public void OnDisable()
    {
        _animating = false;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _index = 0;
        _animating = true;
    }

    public void Hide()
    {
        _animating = false;
        gameObject.SetActive(false);
    }
}
