/*
 * Drives one city marker on the campaign map: owner flag, a mask for player-owned cities, the
 * ruler's initial, selection and target highlights, an idle-officer icon, and a scale that grows
 * with population. Update refreshes the cheap visuals every frame. It redoes the officer scan,
 * title colour and scale only once the timer passes 1.5 s. LateUpdate shows the debug figures when
 * debug mode is on. City must be assigned before the first Update, which reads it every frame. The
 * flag and empty sprites are static and loaded once for all markers.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Data;
using Game.Logic;
using System.Linq;

public class CityController : MonoBehaviour {
	/// <summary>
	/// One scale step per 20000 people; a population of 140000 or more uses the last step, 1.3.
	/// </summary>
	private static float[] _citySizes = {0.9f, 0.95f, 1f, 1.05f, 1.1f, 1.15f, 1.2f, 1.3f};

	private Image _imgCity;
	private Image _imgFlag;
	private Image _imgMask;
	private Image _general;
	private Image _imgSelected;
	private Text _titleText;
    private Text _score;
    private Text _id;
	private Transform _glow;
	private Transform _title;

	/// <summary>
	/// The flag sheet holds four animation frames, each a block with one sprite per kingdom, so
	/// frame f of flag index k is at k + f * _flagKingdomNum.
	/// </summary>
	private static Sprite[] _flags;
	private static Sprite _empty;
	private float _flagAnimation = 0;
	private const int _flagAnimationNum = 4;
	private int _flagKingdomNum;
	private float _flagAnimationSpeed = 6;

	private float _checkTimer = 0;
	private const float CHECK_TIME = 1.5f;

    private GamePlay _gamePlay;

	public City City { get; set; }
	public bool IsSelectable { get; set; }
	public bool IsTarget { get; set; }

	public void Awake() {
		if (_flags == null)
			_flags = AlleriaUnity.LoadAll<Sprite>("Scenario/KingdomFlags", false);
		if (_empty == null)
			_empty = AlleriaUnity.Load<Sprite>("Common/Empty");
		IsSelectable = false;
		_imgCity = transform.Find("imgCity").GetComponent<Image>();
		_imgFlag = transform.Find("imgFlag").GetComponent<Image>();
		_imgMask = transform.Find("imgCity/imgMask").GetComponent<Image>();
		_imgSelected = transform.Find("imgCity/imgSelected").GetComponent<Image>();
		iTweenHelper.ScaleTo(_imgSelected.gameObject, _imgSelected.transform.localScale * 1.2f, 0.5f,0,true, iTween.EaseType.easeOutCubic);
		_glow = transform.Find("Glow");
		_title = transform.Find("Title");
		_titleText = _title.Find("Text").GetComponent<Text>();
        _score = transform.Find("txtScore").GetComponent<Text>();
        _id = transform.Find("Id").GetComponent<Text>();
		_general = transform.Find("General").GetComponent<Image>();
		_flagKingdomNum = _flags.Length / _flagAnimationNum;
		// Starting the timer at CHECK_TIME makes the first Update with a positive frame time run
		// the periodic checks at once instead of after 1.5 s.
		_checkTimer = CHECK_TIME;
        _gamePlay = Game.GameData.GetGamePlay();
	}

	void Update() {
		var kingdom = City.GetKingdom();
		if (kingdom != null) {
			var isCurrentKingdom = (_gamePlay.CurrentKingdom == kingdom);
			var isPlayerKingdom = (_gamePlay.PlayerKingdom == kingdom);
			// At speed 6 the counter passes 4 in about two thirds of a second. An exact 4 is not
			// reset but maps to frame 0 through the modulo, so the frame stays within 0..3.
			_flagAnimation += _flagAnimationSpeed * Time.deltaTime;
			if (_flagAnimation > _flagAnimationNum)
				_flagAnimation = 0;
			var frame = (int)_flagAnimation % _flagAnimationNum;
			// Only the kingdom whose turn it is waves its flag; every other kingdom shows frame 0.
			_imgFlag.sprite = isCurrentKingdom ? _flags[kingdom.FlagIndex + frame * _flagKingdomNum] : _flags[kingdom.FlagIndex];
			_imgMask.gameObject.SetActive(isPlayerKingdom);
			_title.gameObject.SetActive(true);
			_titleText.text = kingdom.GetKing().Name.Substring(0, 1);
		}
		else {
			_imgFlag.sprite = _empty;
			_imgMask.gameObject.SetActive(false);
			_title.gameObject.SetActive(false);
		}
		_imgSelected.gameObject.SetActive(IsSelectable);
		_glow.gameObject.SetActive(IsTarget);

		_checkTimer += Time.deltaTime;
		if (_checkTimer > CHECK_TIME) {
			// An officer counts as free when it is in this city and is either dismissed or started
			// with method Any.
			bool hasFreeGenerals = Game.GameData.GetActiveGenerals().Any(g =>
					g.CityId == City.Id && (g.Status == GeneralStatus.Dismissed || (g.Status == GeneralStatus.Started && g.StartMethod == GeneralStartMethod.Any)));
			_general.gameObject.SetActive(hasFreeGenerals);
			_titleText.color = kingdom.IsTarget() ? Color.red : Color.white;
			_imgCity.transform.localScale = Vector3.one * GetCitySizeByPopulation();
			_checkTimer = 0;
		}
	}

    void LateUpdate() {
        _score.gameObject.SetActive(Game.GameInstance.DebugMode);
        _id.gameObject.SetActive(Game.GameInstance.DebugMode);
        if (Game.GameInstance.DebugMode) {
            transform.Find("txtScore").GetComponent<Text>().text = string.Format(
                "<color=red>{0}</color>/<color=orange>{1}</color>:<color=lime>{2}</color>",
                City.ForceScore, City.Gold, City.Food);
            _id.text = City.Id.ToString();
        }
    }

	private float GetCitySizeByPopulation() {
		int PerChange = 20000;
		// Worked example: a population of 50000 gives index 2 (1.0) with remainder 10000, which
		// adds (1.05 - 1.0) * 0.5 = 0.025 for a scale of 1.025. At the last index nothing is
		// interpolated.
		int index = Game.Logic.GameMath.Clamp(City.Population / PerChange, 0, _citySizes.Length - 1);
		return _citySizes[index] + ((index < _citySizes.Length - 1) ? ((_citySizes[index + 1] - _citySizes[index]) * (City.Population % PerChange) / PerChange) : 0);
	}
}
