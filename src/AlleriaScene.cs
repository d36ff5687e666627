/*
 * Scene changes of the game. ToScene leaves the current scene for another one. AddScene opens an
 * overlay scene (Fight, Duel) on top of the current one and keeps the object its caller hid, until
 * BackScene closes the overlay, shows that object again and sends it SceneCallback with the
 * overlay's name, so the caller goes on from the overlay's result (Main, the battle, a fight).
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class AlleriaScene
{
    /// <summary>
    /// Open overlay scenes, the latest on top, each with the object that waits for its end.
    /// </summary>
    private static readonly Stack<KeyValuePair<string, GameObject>> _addedScenes = new Stack<KeyValuePair<string, GameObject>>();

    public static void ToScene(string name)
    {
        _addedScenes.Clear();
        SceneManager.LoadScene(name);
    }

    public static void AddScene(string name, GameObject waiting)
    {
        _addedScenes.Push(new KeyValuePair<string, GameObject>(name, waiting));
        SceneManager.LoadScene(name, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Closes the top overlay scene and hands control back to the object that opened it.
    /// </summary>
    public static void BackScene()
    {
        var added = _addedScenes.Pop();
        SceneManager.UnloadSceneAsync(added.Key);
        added.Value.SetActive(true);
        added.Value.SendMessage("SceneCallback", added.Key, SendMessageOptions.DontRequireReceiver);
    }
}
