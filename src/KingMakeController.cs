/*
 * A dialog for building a custom ruler: portrait grid, sex toggles, a name field and four
 * rerollable stats, all read from and written to the shared CustomGeneralLogic.CustomInfo.
 * OnEnable syncs the controls to that record each time the dialog opens. The handlers then edit
 * the record, and LateUpdate mirrors the chosen portrait and enables Confirm only for a non-empty
 * name that passes IsChinaString. Confirm generates the ruler, closes the dialog and asks the
 * sibling Select to refresh its kingdoms. Awake hides the dialog, so it stays closed until
 * something activates it.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Data;
using Game.Logic;

public class KingMakeController : MonoBehaviour {
    /// <summary>
    /// The portrait grid has five faces per row, each cell 64 wide and 70 tall.
    /// </summary>
    private const int FACE_ROW_NUM = 5;
    private const int FACE_WIDTH = 64;
    private const int FACE_HEIGHT = 70;

    private Transform _close;
    private Transform _faceList;
    private Transform _avatar;
    private Transform _man;
    private Transform _woman;
    private Transform _stamina;
    private Transform _intelligence;
    private Transform _force;
    private Transform _morality;
    private Transform _refresh;
    private Transform _name;
    private Transform _confirm;

    void Awake() {
        _close = transform.Find("Close");
        _faceList = transform.Find("FaceList");
        _avatar = transform.Find("Avatar");
        _man = transform.Find("Sex/Man");
        _woman = transform.Find("Sex/Woman");
        _stamina = transform.Find("Stamina");
        _intelligence = transform.Find("Intelligence");
        _force = transform.Find("Force");
        _morality = transform.Find("Morality");
        _refresh = transform.Find("Refresh");
        _name = transform.Find("Name/Input");
        _confirm = transform.Find("Confirm");

        _close.GetComponent<Button>().onClick.AddListener(() => gameObject.SetActive(false));
        _refresh.GetComponent<Button>().onClick.AddListener(RefreshProperties);
        _confirm.GetComponent<Button>().onClick.AddListener(Confirm);
        _man.GetComponent<Toggle>().onValueChanged.AddListener(ChangeSexToMan);
        _woman.GetComponent<Toggle>().onValueChanged.AddListener(ChangeSexToWoman);
        _name.GetComponent<InputField>().onValueChanged.AddListener(ChangeName);

        gameObject.SetActive(false);
    }

    void OnEnable() {
        transform.localPosition = Vector2.zero;
        // Confirm starts disabled and LateUpdate enables it once the name qualifies.
        _confirm.GetComponent<Button>().interactable = false;
        // If this changes a toggle's state, its onValueChanged handler runs, and the handler of
        // the toggle turned on reloads the grid and resets the portrait to the first face of that
        // sex.
        _man.GetComponent<Toggle>().isOn = CustomGeneralLogic.CustomInfo.Sex == GeneralSex.Man;
        _woman.GetComponent<Toggle>().isOn = CustomGeneralLogic.CustomInfo.Sex == GeneralSex.Woman;
        _name.GetComponent<InputField>().text = CustomGeneralLogic.CustomInfo.Name;

        LoadAvatarForSex(CustomGeneralLogic.CustomInfo.Sex);
        DisplayProperties();
    }

    void LateUpdate() {
        if (CustomGeneralLogic.CustomInfo != null) {
            _avatar.GetComponent<Image>().sprite = GameUI.GetGeneralImage(CustomGeneralLogic.CustomInfo.AvatarId);
            _confirm.GetComponent<Button>().interactable = !string.IsNullOrEmpty(CustomGeneralLogic.CustomInfo.Name) && CustomGeneralLogic.CustomInfo.Name.IsChinaString();
        }
    }

    void LoadAvatarForSex(GeneralSex sex) {
        var GeneralList = _faceList.Find("Viewport/Content");
        // The first child is a hidden template. It is deactivated before the loop so that only the
        // active clones get destroyed and the template survives for cloning.
        var avatarButton = GeneralList.GetChild(0);
        avatarButton.gameObject.SetActive(false);
        foreach (Transform child in GeneralList)
            if (child.gameObject.activeSelf)
                DestroyObject(child.gameObject);

        // The male range gives 40 faces and the female range gives 30.
        var fromId = (sex == GeneralSex.Man ? 1100 : 1200);
        var toId = (sex == GeneralSex.Man ? 1139 : 1229);
        var oldPos = avatarButton.localPosition;
        var i = 0;
        for (var faceId = fromId; faceId <= toId; faceId++) {
            var avatar = GameObject.Instantiate(avatarButton);
            avatar.gameObject.SetActive(true);
            avatar.SetParent(GeneralList, false);
            // Face i goes to column i % 5 and row i / 5, so the seventh face (i = 6) sits one cell
            // right of and one row below the template.
            avatar.localPosition = new Vector2(oldPos.x + i % FACE_ROW_NUM * FACE_WIDTH, oldPos.y - i / FACE_ROW_NUM * FACE_HEIGHT);
            avatar.GetComponent<Image>().sprite = GameUI.GetGeneralImage(faceId);
            // Copied each iteration because a for loop shares one variable; without the copy every
            // listener would select the value left after the loop.
            var currentAvatarId = faceId;
            avatar.GetComponent<Button>().onClick.AddListener(() => SelectAvatar(currentAvatarId));
            i++;
        }

        var contentSize = GeneralList.GetComponent<RectTransform>().sizeDelta;
        // 40 faces give 40 / 5 * 70 + 35 = 595, and 30 faces give 6 * 70 + 35 = 455.
        contentSize.y = i / FACE_ROW_NUM * FACE_HEIGHT + 35;
        GeneralList.GetComponent<RectTransform>().sizeDelta = contentSize;
    }

    void ChangeSexToMan(bool isOn) {
        // The toggle reports both on and off. Only the switch to on acts, so one toggle turning
        // off as the other turns on doesn't reload the grid twice.
        if (isOn) {
            CustomGeneralLogic.CustomInfo.Sex = GeneralSex.Man;
            LoadAvatarForSex(GeneralSex.Man);
            SelectAvatar(1100);
        }
    }

    void ChangeSexToWoman(bool isOn) {
        if (isOn) {
            CustomGeneralLogic.CustomInfo.Sex = GeneralSex.Woman;
            LoadAvatarForSex(GeneralSex.Woman);
            SelectAvatar(1200);
        }
    }

    void SelectAvatar(int avatarId) {
        CustomGeneralLogic.CustomInfo.AvatarId = avatarId;
    }

    void ChangeName(string name) {
        // The name is trimmed, so a name of only spaces counts as empty for the Confirm check.
        CustomGeneralLogic.CustomInfo.Name = name.Trim();
    }

    void RefreshProperties() {
        // The record returned by Shuffle replaces the shared one, and the stats are then
        // redisplayed from it.
        CustomGeneralLogic.CustomInfo = CustomGeneralLogic.CustomInfo.Shuffle();
        DisplayProperties();
    }

    void DisplayProperties() {
        _stamina.Find("Amount").GetComponent<Text>().text = GameUI.FormatProperty(CustomGeneralLogic.CustomInfo.Stamina);
        _intelligence.Find("Amount").GetComponent<Text>().text = GameUI.FormatProperty(CustomGeneralLogic.CustomInfo.Intelligence);
        _force.Find("Amount").GetComponent<Text>().text = GameUI.FormatProperty(CustomGeneralLogic.CustomInfo.Force);
        _morality.Find("Amount").GetComponent<Text>().text = GameUI.FormatProperty(CustomGeneralLogic.CustomInfo.Morality);
    }

    void Confirm() {
        CustomGeneralLogic.GenerateGeneral();
        gameObject.SetActive(false);
        // Select is looked up among the parent's children, so it must sit under the same parent as
        // this dialog.
        transform.parent.GetComponentInChildren<Select>().RefreshKingdom();
    }
}
