/*
 * Runs the between-rounds panel: it slides in, then waits until completions have been counted for
 * each player plus one more, pauses a second and calls Finish. Completions arrive as events, both
 * from each detail's score animation and from a character dialog ending. Each detail registers
 * itself through a creation event, so Finish can force every score display to its final value.
 * Finish sends the round-complete event at most once per Show, and Hide slides the panel out and
 * deactivates it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PostRoundInfo : MonoBehaviour {

    public GameObject finishedIndicator;

    private RectTransform rectTransform;
    private Vector3 showPosition, hidePosition;
    /// <summary>
    /// Counts completion events since the last Show; detail completions and dialog completions both
    /// add to it.
    /// </summary>
    private int detailsComplete = 0;
    private List<PostRoundInfoDetail> postRoundInfoDetails;
    private bool hasBroadcastFinished;
    private WaitForSeconds finishWait;
    private WaitForSeconds transitionTimeWait;

    public float transitionTime = 0.5f;
    public Vector2 transitionDistance = Vector2.zero;
    public bool isOnscreen {get; private set;}

    void Awake() {
        rectTransform = GetComponent<RectTransform>();
        showPosition = rectTransform.position;
        hidePosition = showPosition;
        hidePosition.x = transitionDistance.x;
        hidePosition.y = transitionDistance.y;
        postRoundInfoDetails = new List<PostRoundInfoDetail>();
        finishWait = new WaitForSeconds(1f);
        // The hide wait runs half a second longer than the tween itself.
        transitionTimeWait = new WaitForSeconds(transitionTime+.5f);

        EventManager.shared.StartListening(this, Notifications.PostRoundInfoDetailCreatedEvent, PostRoundInfoDetailCreatedEvent);
        EventManager.shared.StartListening(this, Notifications.PostRoundInfoDetailCompleteEvent, PostRoundInfoDetailCompleteEvent);
        EventManager.shared.StartListening(this, Notifications.CharacterDialogCompleteEvent, CharacterDialogCompleteEvent);
    }

    public void Show() {
        hasBroadcastFinished = false;
        detailsComplete = 0;
        isOnscreen = false;

        gameObject.SetActive(true);

        rectTransform.position = hidePosition;
        finishedIndicator.SetActive(false);

        StartCoroutine(ShowCoroutine());
    }

    public void Hide() {
        StartCoroutine(HideCoroutine());
    }

    public void Finish(bool indicate = false, bool broadcast = true) {
        for(int i = 0; i < postRoundInfoDetails.Count; i++) {
            // Entries can compare as null once a detail's object has been destroyed, for example
            // after its player was removed.
            if(postRoundInfoDetails[i] != null) {
                postRoundInfoDetails[i].FinishScoreUI();
            }
        }

        // hasBroadcastFinished is reset only in Show, so Finish calls after the first broadcast
        // only snap the scores.
        if(broadcast && !hasBroadcastFinished) {
            EventManager.shared.TriggerEvent(Notifications.PostRoundInfoCompleteEvent);
            hasBroadcastFinished = true;            
        }
        
        if(indicate) {
            // The indicator shows for half a second and then turns off again.
            StartCoroutine("IndicateFinishedCoroutine");
        }
    }

    IEnumerator IndicateFinishedCoroutine() {
        finishedIndicator.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        finishedIndicator.SetActive(false);
    }

    public bool IsComplete() {
        // With 2 players, 3 completions are needed, for example two detail completions plus one
        // dialog completion; any mix of the two event kinds that reaches the count satisfies it.
        return (detailsComplete >= GameState.shared.players.Count+1);
    }

    IEnumerator ShowCoroutine() {
        // isOnscreen turns true only when the slide-in tween completes, while the completion wait
        // below starts at once.
        rectTransform.DOMove(showPosition, transitionTime).SetEase(Ease.OutCubic).SetRelative(false).OnComplete(() => isOnscreen = true);
        while(!IsComplete()) yield return null;
        yield return finishWait;
        Finish();
    }

    IEnumerator HideCoroutine() {
        rectTransform.DOMove(hidePosition, transitionTime).SetEase(Ease.InCubic).SetRelative(false);
        yield return transitionTimeWait;
        isOnscreen = false;
        gameObject.SetActive(false);
    }

    public void PostRoundInfoDetailCreatedEvent(Hashtable data) {
        postRoundInfoDetails.Add((PostRoundInfoDetail)data["postRoundInfoDetail"]);
    }

    public void PostRoundInfoDetailCompleteEvent(Hashtable data) {
        detailsComplete++;
    }

    public void CharacterDialogCompleteEvent(Hashtable data) {
        detailsComplete++;
    }
}
