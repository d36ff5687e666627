/*
 * Runs the title screen. It sets the save path on mobile, loads settings, and reports the launch
 * to a report server while the entry flag allows it. The server's reply may carry a notification,
 * which is shown and kept in player preferences for later viewing. The screen's buttons open the
 * scenario panel and the load and settings dialogs, resume a stored battle, or pick a save file to
 * upload. NetworkHelper posts any object as JSON from a coroutine and passes the reply text to an
 * optional callback; failures are only logged.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static class NetworkHelper
{
    /// <summary>
    /// Must be run through StartCoroutine; giving WWW a body makes it send a POST, and the callback
    /// runs only when the request reports no error.
    /// </summary>
    public static IEnumerator HttpSendJson(string url, object obj, Action<string> callback = null)
    {
        var jsonString = JsonUtility.ToJson(obj);
        var postHeader = new System.Collections.Generic.Dictionary<string, string>();
        postHeader.Add("Content-Type", "application/json");
        var download = new WWW(url, System.Text.Encoding.UTF8.GetBytes(jsonString), postHeader);
        // wait until the download is done
        yield return download;
        // show any error message:
        if (!string.IsNullOrEmpty(download.error))
        {
            Debug.Log("Error Sending Error to Server: " + download.error + "@" + url);
        }
        else
        {
            Debug.Log(download.text);
            if (callback != null)
            {
                callback(download.text);
            }
        }
    }
}
public class Title : MonoBehaviour
{
    /// <summary>
    /// Launch report posted by EnterGame; JsonUtility serializes its public fields by name.
    /// </summary>
    public class UnityEntryDetail
    {
        public string ProductName;
        public string Platform;
        public string EntryTime;
        public string Version;
        public string DeviceIdentity;
        public string DeviceModel;
        public string DeviceType;
        public string DeviceName;
        public string OperationSystem;
    }
    /// <summary>
    /// Reply to the launch report; its notification fields drive the title's notification popup and
    /// button.
    /// </summary>
    public class UnityEntryResult
    {
        public string Name;
        public string Version;
        public string Url;
        public string NotificationId;
        public string NotificationTitle;
        public string NotificationContent;
    }

    /// <summary>
    /// Save-file report: Title holds the index file's text and ContentBase64 the save bytes as
    /// Base64.
    /// </summary>
    public class UnityRecordDetail
    {
        public string ProductName;
        public string Platform;
        public string ReportTime;
        public string Version;
        public string DeviceIdentity;
        public string Title;
        public string ContentBase64;
    }

    private Button _notification;
    /// <summary>
    /// Player-preferences key under which the last received reply JSON is stored.
    /// </summary>
    private const string NOTIFICATION_JSON = "notificatioin_json";

    public void Awake()
    {
        if (Application.isMobilePlatform)
        {
            // Set before LoadSetting so that settings and saves on mobile use the persistent data
            // folder.
            GameData.SAVE_PATH = Application.persistentDataPath;
        }

        GameInstance.LoadSetting();
        EnterGame();
        GameInstance.RecycleResource();

        _notification = transform.Find("palBack/Notification").GetComponent<Button>();
        _notification.onClick.AddListener(_showNotification);
    }

    void Start()
    {
        // Passing false loads the built-in data; the F12 switch in Update reloads with true.
        GameData.InitGameData(false);
        GameUI.InitGameUI();
        transform.Find("palBack/FullScreen").gameObject.SetActive(Application.platform == RuntimePlatform.WindowsPlayer);
        transform.Find("palBack/Version").GetComponent<Text>().text = string.Format("ver {0}", Application.version);
        transform.Find("palBack/Version").gameObject.PunchScale(Vector3.one * 2, 1.5f, 0, false);

        // The function buttons slide up into place from half a screen height below, over 0.6
        // seconds.
        transform.Find("palBack/Functions").gameObject.LocalMoveFrom(transform.Find("palBack/Functions").localPosition + Vector3.down * Screen.height / 2, 0.6f, 0, false, iTween.EaseType.easeOutCubic);

        // The resume-battle button appears only when a battle save exists, and the notification
        // button is enabled only once a reply has been stored.
        transform.Find("palBack/BattleLoad").gameObject.SetActive(GameData.HasBattleSave());
        _notification.interactable = PlayerPrefs.HasKey(NOTIFICATION_JSON);
    }

    // Update is called once per frame
    void Update()
    {

        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (Input.GetKeyUp(KeyCode.F12))
            {
                // Works once: the external-data flag blocks repeats, and nothing changes unless a
                // Data folder exists in the working directory.
                if (Directory.Exists("Data") && !GameInstance.UseExternalData)
                {
                    GameUI.ShowNotification("打开外部数据方式", "请把数据复制到程序同级的Data目录下");
                    GameInstance.UseExternalData = true;
                    GameData.InitGameData(true);
                }
            }
        }
        

    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void NewGame()
    {
        var palScenario = transform.Find("palScenario");
        // Resets the scenario panel to the centre before activating it; its first activation
        // builds its contents.
        palScenario.localPosition = Vector3.zero;
        palScenario.gameObject.SetActive(true);
    }

    public void LoadGame()
    {
        GameUI.ShowGameLoad();
    }

    public void ShowSetting()
    {
        GameUI.ShowSetting("Title");
    }

    public void LoadBattle()
    {
        GameUI.ShowConfirmBox("是否继续之前的战役,继续游戏后该存档会被清除？", () =>
        {
            var battleData = GameData.LoadCurrentBattle();
            // A null load leaves the title as it is.
            if (battleData != null)
            {
                var battle = new Battle(battleData, true);
                BattleLogic.StartBattle(battle);
                GameUI.FadeOut("Battle");
            }
        });
    }

    public void ReportRecord()
    {
        var obj = AlleriaUnity.Instantiate<GameObject>("Title/palSave", transform);
        var saveController = obj.GetComponent<SaveSelectController>();
        // The save panel runs in report mode and calls _sendBadRecord with the chosen save index.
        saveController.Show(SaveSelectController.Usage.Report, _sendBadRecord);
    }

    private void EnterGame()
    {
        // The flag is set before sending, so later calls skip the report while it stays set.
        if (!GameInstance.FirstEntry)
        {
            GameInstance.FirstEntry = true;
            var entryData = new UnityEntryDetail()
            {
                ProductName = Application.productName,
                Platform = Application.platform.ToString(),
                EntryTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Version = Application.version,
                DeviceIdentity = SystemInfo.deviceUniqueIdentifier,
                DeviceModel = SystemInfo.deviceModel,
                DeviceType = SystemInfo.deviceType.ToString(),
                DeviceName = SystemInfo.deviceName,
                OperationSystem = SystemInfo.operatingSystem
            };

            var url = string.Empty;
            // The editor reports to a local server; builds report to the remote one.
            if (Application.isEditor)
            {
                url = "http://localhost:8888/api/unity/reportentry";
            }
            else
            {
                url = "http://www.reports.example:88/api/unity/reportentry";
            }
            StartCoroutine(NetworkHelper.HttpSendJson(url, entryData, _receiveEntryResult));
        }
    }

    private void _receiveEntryResult(string result)
    {
        var entryResult = JsonUtility.FromJson<UnityEntryResult>(result);
        if (entryResult != null)
        {
            Debug.Log(entryResult.Version);
            Debug.Log(entryResult.Url);
            // The reply is compared as raw text, so any change counts as new: a reply that differs
            // only in Version is shown again. In the editor it is shown every time.
            if (!PlayerPrefs.HasKey(NOTIFICATION_JSON) || PlayerPrefs.GetString(NOTIFICATION_JSON) != result || Application.isEditor)
            {
                GameUI.ShowNotification(entryResult.NotificationTitle, entryResult.NotificationContent);
                PlayerPrefs.SetString(NOTIFICATION_JSON, result);
                _notification.interactable = true;
            }
        }
    }

    private void _showNotification()
    {
        if (!PlayerPrefs.HasKey(NOTIFICATION_JSON))
        {
            return;
        }

        // Re-shows the stored reply; nothing happens until a reply has been received.
        var entryResult = JsonUtility.FromJson<UnityEntryResult>(PlayerPrefs.GetString(NOTIFICATION_JSON));
        if (entryResult != null)
        {
            GameUI.ShowNotification(entryResult.NotificationTitle, entryResult.NotificationContent);
        }
    }

    private void _sendBadRecord(int recordIndex)
    {
        var indexFilePath = GameData.GetSaveIndexFilePath(recordIndex);
        var saveFilePath = GameData.GetSaveFilePath(recordIndex);
        // If either file is missing, the read throws and nothing is sent.
        var indexContent = File.ReadAllText(indexFilePath);
        var saveContent = File.ReadAllBytes(saveFilePath);
        var record = new UnityRecordDetail()
        {
            ProductName = Application.productName,
            Platform = Application.platform.ToString(),
            ReportTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            Version = Application.version,
            DeviceIdentity = SystemInfo.deviceUniqueIdentifier,
            Title = indexContent,
            ContentBase64 = Convert.ToBase64String(saveContent)
        };
        var url = string.Empty;
        if (Application.isEditor)
        {
            url = "http://localhost:8888/api/unity/reportrecord";
        }
        else
        {
            url = "http://www.reports.example:88/api/unity/reportrecord";
        }
        // No callback is passed, so the server's reply is only logged.
        StartCoroutine(NetworkHelper.HttpSendJson(url, record));
    }
}
