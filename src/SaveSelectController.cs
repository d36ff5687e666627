/*
 * Shows a nine-slot save list used for saving, loading or picking a report slot. Show builds one
 * button per slot from that slot's index file, labels it with the file's text or a placeholder,
 * and marks the most recently written slot. Clicking a button recovers the slot number from the
 * button's name. The number is then either handed to the caller's callback or used to load the
 * game directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Game;
using Game.Logic;

/// <summary>
/// 存档界面表示器。
/// </summary>
public class SaveSelectController : MonoBehaviour
{
    /// <summary>
    /// 操作方式。
    /// </summary>
    public enum Usage
    {
        /// <summary>
        /// 存档。
        /// </summary>
        Save,

        /// <summary>
        /// 读档。
        /// </summary>
        Load,

        /// <summary>
        /// 报告。
        /// </summary>
        Report
    }

    /// <summary>
    /// 当选择后的回调。
    /// </summary>
    private System.Action<int> _handleSave;

    /// <summary>
    /// 操作方式。
    /// </summary>
    private Usage _usage;

    /// <summary>
    /// 存档名前缀。
    /// </summary>
    private const string SAVE_PREFIX = "save";

    /// <summary>
    /// 初始化被执行。
    /// </summary>
    public void Awake()
    {
        // Starts hidden; Show activates it.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 初始化后被执行。
    /// </summary>
    void Start()
    {
    }

    /// <summary>
    /// 每次更新时被执行。
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            // Right-click cancels only when loading or picking a report, matching the back button
            // shown in those modes; the save dialog cannot be dismissed this way.
            if (_usage == Usage.Load || _usage == Usage.Report)
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// 显示自身。
    /// </summary>
    /// <param name="usage">操作方式。</param>
    /// <param name="click">存档点击后的回调。</param>
    public void Show(Usage usage, System.Action<int> click = null)
    {
        _usage = usage;
        _handleSave = click;
        gameObject.SetActive(true);
        transform.Find("btnBack").gameObject.SetActive(_usage == Usage.Load || _usage == Usage.Report);
        
        var startPosition = new Vector2(0, 200);

        GameObject lastSave = null;
        System.DateTime lastSaveTime = System.DateTime.MinValue;
        for (int i = 0; i < 9; i++)
        {
            string filePath = GameData.GetSaveIndexFilePath(i);

            FileInfo saveFile = new FileInfo(filePath);

            // Slots are stacked 50 units apart starting from y = 200, so slot 3 sits at y = 50 and
            // slot 8 at y = -200.
            GameObject saveSelect = AlleriaUnity.Instantiate<GameObject>("Title/btnSave", transform, new Vector3(startPosition.x, startPosition.y - (50 * i)), true, true);
            // The name carries the slot index that _selectSave parses back.
            saveSelect.name = SAVE_PREFIX + i;
            // When saving, any slot can be overwritten; in the other modes, only slots with an
            // existing file can be picked.
            saveSelect.GetComponent<Button>().interactable = _usage == Usage.Save || saveFile.Exists;
            saveSelect.GetComponent<Button>().onClick.AddListener(_selectSave);

            Text saveText = saveSelect.GetComponentInChildren<Text>();
            if (saveFile.Exists)
            {
                using (StreamReader sr = saveFile.OpenText())
                {
                    saveText.text = sr.ReadToEnd();
                }

                // Tracks the newest file by last write time so that its New marker can be lit
                // after the loop.
                if (saveFile.LastWriteTime > lastSaveTime)
                {
                    lastSaveTime = saveFile.LastWriteTime;
                    lastSave = saveSelect;
                }
            }
            else
            {
                saveText.text = string.Format("{0}. {1}", i + 1, "无记录");
            }

            // The ninth slot still shows its text but is disabled as a save target.
            if (i == 8 && _usage == Usage.Save)
            {
                saveSelect.GetComponent<Button>().interactable = false;
            }
        }

        if (lastSave != null)
        {
            lastSave.transform.Find("New").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 选择存档。
    /// </summary>
    private void _selectSave()
    {
        GameObject saveObj = EventSystem.current.currentSelectedGameObject;
        // For a button named save4, this yields slot 4.
        int saveIndex = int.Parse(saveObj.name.Substring(SAVE_PREFIX.Length));
        AlleriaUnity.PlaySound(gameObject, "Common/ButtonEnter");
        if (_usage == Usage.Save || _usage == Usage.Report)
        {
            _handleSave(saveIndex);
            Hide();
        }
        else
        {
            GameData.LoadGamePlay(saveIndex);
            GameUI.FadeOut("Main");
        }
    }

    /// <summary>
    /// 收起自身。
    /// </summary>
    public void Hide()
    {
        DestroyObject(gameObject);
    }
}
