/*
 * Base controller of a scene root (Main, Battle): it holds the scene's music source and pauses or
 * resumes it. Music plays only while the Music setting is on, so turning the setting off in the
 * settings dialog silences the scene at the next frame.
 */
using Game;
using UnityEngine;

public class GameBaseController : MonoBehaviour
{
    /// <summary>
    /// False while a caller has paused the music (an event sound or a battle message plays).
    /// </summary>
    private bool _play = true;

    private AudioSource _music;

    void Awake()
    {
        _music = GetComponent<AudioSource>();
    }

    void Update()
    {
        if (!GameInstance.Music && _music.isPlaying)
        {
            _music.Pause();
        }
        else if (GameInstance.Music && _play && !_music.isPlaying && _music.clip != null)
        {
            _music.UnPause();
        }
    }

    /// <summary>
    /// 开关场景音乐
    /// </summary>
    /// <param name="play">是否播放</param>
    public void ToggleAudio(bool play)
    {
        _play = play;
        if (play && GameInstance.Music)
        {
            _music.UnPause();
        }
        else
        {
            _music.Pause();
        }
    }
}
