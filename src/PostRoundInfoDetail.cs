/*
 * Shows one player's round score: character name, colour, pose, connection strength, and a
 * progress bar that counts up from the last shown score to the current one. Each detail removes
 * itself in Awake when no player holds its index, announces itself in Start so PostRoundInfo can
 * track it, and redraws on every enable. The count-up ticks one whole point per beat with a sound,
 * an optional rumble and a flash. FinishScoreUI then snaps to the final score and sends the
 * completion event that PostRoundInfo counts. Removing the player finishes and destroys the
 * detail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QUAMEBEX;

public class PostRoundInfoDetail : MonoBehaviour {

    public PlayerIndex playerIndex;

    public Image mug;
    public Text characterName;
    public Slider progressBar;
    public Text progressLabel;
    public Image flasher;
    public Rumble rumble;
    public AudioEvent scoreAudio;
    public ConnectionStrengthIndicator connectionIndicator;

    private PlayerController owner;
    private float lastScore;
    private int maxValue;
    private WaitForSeconds flashWait;
    private WaitForSeconds secondWait;

    public int flashCount = 3;
    public float totalTime = 3f;

    void Awake() {
        if(GameState.shared.PlayerForIndex(playerIndex) == null) {
            Destroy(gameObject);
            // Disabling the component keeps OnEnable from running its UI update on the empty slot
            // before the destroy takes effect.
            enabled = false;
            return;
        }

        EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, new System.Action<Hashtable>(PlayerRemovedEvent));
        Reset();
    }

    void Start() {
        EventManager.shared.TriggerEvent(Notifications.PostRoundInfoDetailCreatedEvent, new Hashtable(){
            {"postRoundInfoDetail", this}
        });
    }

    void PlayerRemovedEvent(Hashtable data) {
        if(((PlayerIndex)data["playerIndex"]) == playerIndex) {
            FinishScoreUI();
            Destroy(gameObject);   
        }
    }

    void Reset() {
        flashWait = new WaitForSeconds(0.02f);
        secondWait = new WaitForSeconds(1f);
        // The bar's full value is the current winner's floored score in modes flagged
        // highScoreProgress, and otherwise GameState's mods.modifier.
        maxValue = (DataManager.shared.CurrentGameMode.highScoreProgress) ? MatchSceneController.shared.rules.Winner().score.FloorInt() : GameState.shared.mods.modifier;
        lastScore = 0;
    }

    public void UpdateUI() {

        // In round one the baseline resets, so the count starts from zero and the maximum is
        // recomputed; later rounds start from the previous round's score.
        if(MatchSceneController.shared != null && MatchSceneController.shared.currentRound == 1) {
            Reset();
        }
        
        UpdatePlayerUI();
        // UpdatePlayerUI runs first because the count-up reads owner.
        StartCoroutine("UpdateScoreUI");
    }

    void OnEnable() {
        UpdateUI();
    }

    IEnumerator UpdateScoreUI() {
        flasher.enabled = false;
        UpdateProgressUI(lastScore.FloorInt());
        float scoreDifference = owner.score - lastScore;
        yield return secondWait;

        if(lastScore < owner.score) {
            // One beat per point spread over totalTime: lastScore 2 and score 5 with totalTime 3
            // give a 1 second beat, showing 3, 4 and 5 in turn.
            WaitForSeconds beatWait = new WaitForSeconds(totalTime / scoreDifference);
            for(int i = lastScore.FloorInt()+1; i <= owner.score.FloorInt(); i++) {
                UpdateProgressUI(i);
                StopFlashing();
                StartCoroutine("FlashScore");
                yield return beatWait;
            }
        }

        // Also reached when the score did not rise, so the completion event is still sent.
        FinishScoreUI();

        yield return null;
    }

    public void FinishScoreUI() {
        // Any count-up still running stops, and lastScore becomes the baseline for the next
        // round's count-up; each call sends another completion event.
        StopAllCoroutines();
        StopFlashing();
        lastScore = owner.score;
        UpdateProgressUI(owner.score.FloorInt());

        EventManager.shared.TriggerEvent(Notifications.PostRoundInfoDetailCompleteEvent);
    }

    void UpdateProgressUI(int scoreValue) {
        // The bar shows the fraction of maxValue, so 3 points out of 10 fill 0.3 of the bar.
        progressBar.value = ((float)scoreValue) / ((float)maxValue);
        progressLabel.text = PlayerScore.FormattedScore(scoreValue, true);
    }

    void StopFlashing() {
        // FlashScore is started by its name string, which lets it be stopped here by the same
        // name.
        StopCoroutine("FlashScore");
        flasher.enabled = false;
    }

    IEnumerator FlashScore() {
        AudioManager.Play(scoreAudio, null, 1f);

        if(rumble != null) {
            rumble.StartRumble(1f);
        }

        // Each flash cycle takes two 0.02 second waits, so the default 3 flashes last about 0.12
        // seconds.
        for(int i = 0; i < flashCount; i++) {
            flasher.enabled = true;
            yield return flashWait;
            flasher.enabled = false;
            yield return flashWait;
        }
        StopFlashing();
    }

    void UpdatePlayerUI() {
        // owner is refreshed on each UpdateUI, before the count-up uses it.
        owner = GameState.shared.PlayerControllerForIndex(playerIndex);
        Color color = DataManager.ColorForPlayerIndex(playerIndex);
        characterName.color = color;
        characterName.text = owner.characterInfo.Title().ToUpper();
        characterName.GetComponent<Shadow>().effectColor = color.SetAlpha(Constants.TEXT_SHADOW_ALPHA);
        progressBar.fillRect.GetComponent<Image>().color = color;
        progressLabel.color = color;
        progressLabel.GetComponent<Shadow>().effectColor = color.SetAlpha(Constants.TEXT_SHADOW_ALPHA);
        flasher.color = color.SetAlpha(0.5f);
        mug.sprite = owner.characterInfo.poseImages[((int)playerIndex)];
        connectionIndicator.SetRtt(GameState.shared.PlayerForIndex(playerIndex).rtt);
    }
}
