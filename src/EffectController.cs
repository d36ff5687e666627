/*
 * Sits on a spawned effect (a battle strategy's animation). The effect plays for Duration seconds,
 * then CallBack runs once and the effect object is destroyed.
 */
using System;
using UnityEngine;

public class EffectController : MonoBehaviour
{
    public float Duration = 1f;

    /// <summary>
    /// Run when the effect has finished; may be left null.
    /// </summary>
    public Action CallBack { get; set; }

    void Start()
    {
        this.Invoke(_finish, Duration);
    }

    private void _finish()
    {
        if (CallBack != null)
        {
            CallBack();
        }

        Destroy(gameObject);
    }
}
