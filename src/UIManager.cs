/*
 * Central helper for screen UI: one instance owns the canvas, and static methods load prefabs from
 * Resources, parent them to that canvas and hand them their content. On every scene load it
 * reattaches the canvas to the tagged UI camera and dismisses open notices and choice dialogs.
 * Screen fades reuse one fader, while transitions always replace the old transitioner. Callers
 * need the shared instance in place, since most helpers read shared.canvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Popcron;
using System.Collections;
using System.Collections.Generic;

public class UIManager : MonoBehaviour { 

  public static UIManager shared;

  public Sprite[] icons;

  Canvas canvas;

  public string cameraTag         = "UI Camera";

  public int planeDistance = 1;

  void Awake() {
    if (shared == null) {
      shared = this;
      canvas = GetComponent<Canvas>();

      UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
      // A camera tagged with cameraTag must exist here and in each loaded scene.
      canvas.worldCamera = GameObject.FindGameObjectWithTag(cameraTag).GetComponent<Camera>();
    }
    else if (shared != this) {
      Destroy(gameObject);
    }
  }

  void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) {
    canvas.worldCamera = GameObject.FindGameObjectWithTag(cameraTag).GetComponent<Camera>();
    canvas.planeDistance = planeDistance;
    // Notices and choice dialogs from the previous scene are removed so none carry over.
    DismissAllNotices();
    DismissAllChoiceDialogs();
  }

  public static Sprite IconForType(UIIconType iconType) {
    var icon = shared.icons[0];
    if (iconType != UIIconType.None) {
      // Values index icons by their numeric value, so the icons array must follow the enum's
      // order; None falls back to icons[0].
      icon = shared.icons[(int)iconType];
    }
    return icon;
  }

  public static string UpdateTooltip(Text targetLabel, GameObject selectedObject = null, string newTooltip = null) {
    // Clears the label first, so both empty returns also leave it blank.
    targetLabel.text = string.Empty;

    if (newTooltip != null) {
      // An explicit tooltip wins over any Tooltip component.
      targetLabel.text = newTooltip;
      return newTooltip;
    }

    if (selectedObject == null) {
      return string.Empty;
    }

    var tooltip = selectedObject.GetComponent<Tooltip>();

    if (tooltip == null) {
      return string.Empty;
    }

    // Looks up the component's localeID in the tooltips table, then both shows and returns it.
    return targetLabel.text = LocaleManager.Value("tooltips", tooltip.localeID);
  }

  public static void TintUIMaterial(Image image, Color tintColor) {
    // Make new material to tint
    Material newTintedMaterial = new Material(image.material);
    // Works on a copy so images sharing the original material keep their color; each call makes a
    // new material.
    newTintedMaterial.SetColor("_MaskColor", tintColor);
    image.material = newTintedMaterial;
  }

  public static GameObject ChoiceDialog(
    string newTitle = "",
    string newMessage = "",
    string okText = "OK",
    Action okAction = null,
    string cancelText = "Cancel",
    Action cancelAction = null,
    UIIconType newType = UIIconType.None,
    GameObject selectedOnDismissal = null,
    string newID = ""
  ) {
    var choiceDialogObject = Instantiate(Resources.Load<GameObject>("UI/Choice Dialog"));
    // false keeps the prefab's local layout instead of its world position when moved under the
    // canvas.
    choiceDialogObject.transform.SetParent(shared.canvas.transform, false);

    var dialog = choiceDialogObject.GetComponentInChildren<ChoiceDialog>();
    dialog.Initialize(newTitle, newMessage, okText, okAction, cancelText, cancelAction, newType, selectedOnDismissal, newID);
    dialog.Show();

    return choiceDialogObject;
  }

  public static bool ChoiceDialogOnscreen() {
    // True while any ChoiceDialog is in the scene.
    return FindObjectsOfType<ChoiceDialog>().Length > 0;
  }

  public static void DismissAllChoiceDialogs() {
    var choiceDialogs = FindObjectsOfType<ChoiceDialog>();
    for (int i = choiceDialogs.Length - 1; i >= 0; i--) {
      choiceDialogs[i].Dismiss();
    }
  }

  /// <summary>
  /// Display a notice to the user.
  /// </summary>
  public static void Notice(
    string newTitle = "",
    string newMessage = "",
    UIIconType newType = UIIconType.None,
    float delay = 0
  ) {

    // The coroutine runs on the shared instance, so the caller's object does not need to stay
    // active for the delay.
    shared.StartCoroutine(NoticeCoroutine(newTitle, newMessage, newType, delay));
  }

  static IEnumerator NoticeCoroutine(
    string newTitle = "",
    string newMessage = "",
    UIIconType newType = UIIconType.None,
    float delay = 0
  ) {
    yield return new WaitForSeconds(delay);

    GameObject noticeObject;

    noticeObject = Instantiate(Resources.Load<GameObject>("UI/Notice"));
    noticeObject.transform.SetParent(shared.canvas.transform, false);

    var notice = noticeObject.GetComponent<Notice>();
    notice.Initialize(newTitle, newMessage, newType);
    notice.Show();

    // Update all notices to make sure they see themselves coming
    var notices = FindObjectsOfType<Notice>();
    for (int i = 0; i < notices.Length; i++) {
      // Every notice, the new one included, recomputes its index so the stack reflects the added
      // entry.
      notices[i].UpdateIndex();
    }
  }

  public static void DismissAllNotices() {
    var notices = FindObjectsOfType<Notice>();
    for (int i = notices.Length - 1; i >= 0; i--) {
      notices[i].Dismiss();
    }
  }

  public static GameObject DialogText(string[] lines, Sprite characterImage = null) {
    // No lines means nothing is created and the caller gets null.
    if (lines.Length == 0) {
      return null;
    }

    var dialogTextObject = Instantiate(Resources.Load<GameObject>("UI/Dialog Text"));
    dialogTextObject.transform.SetParent(shared.canvas.transform, false);

    var dialog = dialogTextObject.GetComponentInChildren<DialogText>();

    dialog.Initialize(lines, characterImage);
    
    return dialogTextObject;
  }

  public static GameObject BigMessage(string message, float time = 1, Canvas parentCanvas = null) {
    var bigMessageObject = Instantiate(Resources.Load<GameObject>("UI/Big Message"));
    // A given canvas overrides the shared one.
    bigMessageObject.transform.SetParent((parentCanvas == null) ? shared.canvas.transform : parentCanvas.transform, false);

    var bigMessage = bigMessageObject.GetComponentInChildren<BigMessage>();
    bigMessage.Show(message, time);

    return bigMessageObject;
  }

  public static void PopcornText(string text, Vector3 location, bool noMotion = false, float lifeTime = -1) {
    var popcornTextObject = Instantiate(Resources.Load<GameObject>("UI/Bonus Text"));
    // Not parented to the canvas; it sits at location in x and y and keeps the prefab's own depth.
    popcornTextObject.transform.position = new Vector3(location.x, location.y, popcornTextObject.transform.position.z);
    popcornTextObject.GetComponentInChildren<Text>().text = text;

    if (noMotion) {
      // Zero travel keeps the text in place; a positive lifeTime overrides the prefab's, while the
      // default -1 keeps it.
      popcornTextObject.GetComponentInChildren<Popcorning>().travelDistance = Vector2.zero;
    }
    if (lifeTime > 0) {
      popcornTextObject.GetComponentInChildren<Popcorning>().lifeTime = lifeTime;
    }
  }

  public static GameObject BubbleMessage(string message, float time = 5) {
    var bubbleMessageObject = Instantiate(Resources.Load<GameObject>("UI/Bubble Message"));
    bubbleMessageObject.transform.SetParent(shared.canvas.transform, false);

    var bubbleMessage = bubbleMessageObject.GetComponentInChildren<BubbleMessage>();
    bubbleMessage.Show(message, time);

    return bubbleMessageObject;
  }

  public static GameObject TimeWarning(string message) {
    var timeWarningObject = Instantiate(Resources.Load<GameObject>("UI/Time Warning"));
    timeWarningObject.transform.SetParent(shared.canvas.transform, false);

    var timeWarning = timeWarningObject.GetComponentInChildren<TimeWarning>();
    timeWarning.Show(message);

    return timeWarningObject;
  }

  public static GameObject ScreenFadeIn(System.Action postFadeDelegate = null) {
    return ScreenFade(false, postFadeDelegate);
  }

  public static GameObject ScreenFadeOut(System.Action postFadeDelegate = null) {
    return ScreenFade(true, postFadeDelegate);
  }

  public static GameObject ScreenFade(bool fadeOut = true, System.Action postFadeDelegate = null) {
    GameObject faderObject = null;
    ScreenFader fader = FindObjectOfType<ScreenFader>();
    // An existing fader is reused, so repeated fades drive one object instead of stacking new
    // ones.
    if (fader == null) {
      faderObject = Instantiate(Resources.Load<GameObject>("UI/Screen Fader"));
      fader = faderObject.GetComponent<ScreenFader>();
    }
    else {
      faderObject = fader.gameObject;
    }

    if (fadeOut) {
      fader.FadeOut(postFadeDelegate);
    }
    else {
      fader.FadeIn(postFadeDelegate);
    }
    return faderObject;
  }

  public static GameObject ScreenTransitionIn(System.Action postTransitionDelegate = null) {
    return ScreenTransition(true, postTransitionDelegate);
  }

  public static GameObject ScreenTransitionOut(System.Action postTransitionDelegate = null) {
    return ScreenTransition(false, postTransitionDelegate);
  }

  public static GameObject ScreenTransition(bool transitionIn = true, System.Action postTransitionDelegate = null) {
    var transitioner = FindObjectOfType<ScreenTransitioner>();
    if (transitioner != null) {
      // Unlike fades, any current transitioner is destroyed and a fresh one is made on each call.
      Destroy(transitioner.gameObject);
    }
    var transitionerObject = Instantiate(Resources.Load<GameObject>("UI/Screen Transitioner"));
    transitioner = transitionerObject.GetComponent<ScreenTransitioner>();

    if (transitionIn) {
      // transitionIn true maps to the transitioner's FadeOut, and false maps to FadeIn.
      transitioner.FadeOut(postTransitionDelegate);
    }
    else {
      transitioner.FadeIn(postTransitionDelegate);
    }
    return transitionerObject;
  }
}
