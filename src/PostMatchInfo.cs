/*
 * Drives the post-match panel. Show records the winner and picks the stats panel or the challenge
 * results panel by challenge mode. It then fills in the winner's colour, pose and localized title,
 * slides the panel in with a tween, and hands focus to a host-specific or client-specific control
 * once the slide's wait has passed. Hide reverses the slide and deactivates the object. In
 * challenge mode, a map-selected event enables the play button only when the chosen map's
 * challenge is not locked.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class PostMatchInfo : MonoBehaviour {

	public GameObject firstSelectedHost;
	public GameObject firstSelectedClient;
	public Image winnerBGImage;
	public Image winnerImage;
	public Text winnerText;
	public GameObject postMatchStatsResults, postMatchChallengeResults;
	public PlanetSelector planetSelector;
	public MapSelector mapSelector;
	public Button playButton;

	private RectTransform rectTransform;
    private Vector3 showPosition, hidePosition;
    private CanvasGroup canvasGroup;
    private PlayerController winner;
    private WaitForSeconds transitionTimeWait;

    public float transitionTime = 0.5f;
    public Vector2 transitionDistance = Vector2.zero;

    void Awake() {
    	rectTransform = GetComponent<RectTransform>();
    	canvasGroup = GetComponent<CanvasGroup>();
    	EventManager.shared.StartListening(this, Notifications.MapSelectedEvent, MapSelectedEvent);

    	// The position at Awake time is the on-screen spot; the hidden spot keeps its z but takes
    	// transitionDistance as its absolute x and y.
    	showPosition = rectTransform.position;
        hidePosition = showPosition;
        hidePosition.x = transitionDistance.x;
        hidePosition.y = transitionDistance.y;
        // Cached once, so a later change to transitionTime changes the tween length but not this
        // wait.
        transitionTimeWait = new WaitForSeconds(transitionTime);

        // Random planet and map picks are offered only outside challenge mode.
        planetSelector.allowRandom = !GameState.shared.mods.challengeMode;
        mapSelector.allowRandom = !GameState.shared.mods.challengeMode;
    }

    void UpdateUI() {
    	// With no winner, as with Show's default null, the winner colour, pose and text are left
    	// unchanged.
    	if(winner != null) {
    		Color color = DataManager.ColorForPlayerIndex(winner.playerIndex);
    		winnerBGImage.color = color;
    		// The pose sprite is picked by the winner's player index, so poseImages needs an entry
    		// for every index in use.
    		winnerImage.sprite = winner.characterInfo.poseImages[(int)winner.playerIndex];
    		winnerText.text = string.Format(LocaleManager.Value("ui", "winner"), winner.characterInfo.Title()).ToUpper();
    		winnerText.color = color;
    		winnerText.GetComponent<Shadow>().effectColor = new Color(color.r, color.g, color.b, Constants.TEXT_SHADOW_ALPHA);
    	}
    }

    void MapSelectedEvent(Hashtable data) {
    	MapInfo mapFile = (MapInfo)data["mapInfo"];
    	if(GameState.shared.mods.challengeMode) {
    		// The lock check reads the map from GameState rather than from the event's payload.
    		playButton.interactable = !DataManager.shared.ChallengeLockedForMap(GameState.shared.mods.botSkill, GameState.shared.mapInfo);
    	}
    }

    public void Show(PlayerController newWinner = null) {
    	postMatchStatsResults.SetActive(!GameState.shared.mods.challengeMode);
    	postMatchChallengeResults.SetActive(GameState.shared.mods.challengeMode);
    	winner = newWinner;
    	UpdateUI();
    	gameObject.SetActive(true);
        StartCoroutine(ShowCoroutine());
    }

    IEnumerator ShowCoroutine() {
    	// Focus is cleared and input is blocked while the panel moves, so no control reacts
    	// mid-slide; SelectFirstSelected restores both after the wait.
    	EventSystem.current.SetSelectedGameObject(null);
        rectTransform.position = hidePosition;
        canvasGroup.interactable = false;
        rectTransform.DOMove(showPosition, transitionTime).SetEase(Ease.OutCubic).SetRelative(false);
        yield return transitionTimeWait;
        SelectFirstSelected();
    }

    public void SelectFirstSelected() {
    	canvasGroup.interactable = true;
    	// The server selects firstSelectedHost and every other peer selects firstSelectedClient.
    	EventSystem.current.SetSelectedGameObject(NetManager.shared.IsServer() ? firstSelectedHost : firstSelectedClient);
    }

    public void Hide() {
    	StartCoroutine(HideCoroutine());        
    }

    IEnumerator HideCoroutine() {
    	EventSystem.current.SetSelectedGameObject(null);
    	canvasGroup.interactable = false;
        rectTransform.DOMove(hidePosition, transitionTime).SetEase(Ease.InCubic).SetRelative(false);
        // The object is deactivated only after two transition waits, by which time the tween has
        // ended.
        yield return transitionTimeWait;
        
    	yield return transitionTimeWait;

    	gameObject.SetActive(false);
    }
}
