/// <summary>
/// Modal confirmation dialog with an optional OK action and a cancel action that remembers which UI
/// element to select once it closes. Initialize fills in the text and wires the button listeners.
/// Show dismisses every other ChoiceDialog in the scene, selects cancel and transitions in. Every
/// dismissal fires ChoiceDialogDismissedEvent with this dialog in its data and then destroys the
/// GameObject.
/// </summary>
public class ChoiceDialog : UnityEngine.MonoBehaviour {
    public UnityEngine.CanvasGroup container;
    public UIIcon icon;
    public UnityEngine.UI.Text titleText;
    public UnityEngine.UI.Text messageText;
    public UnityEngine.UI.Button okButton;
    public UnityEngine.UI.Button cancelButton;
    public Transitioner transitioner;
    private UIIconType type;
    public string dialogID {
        get;
        private set;
    }
    public UnityEngine.GameObject selectedNext {
        get;
        private set;
    }
    private void Awake() {
        type = UIIconType.None;
        // The dialog starts hidden until Show is called.
        base.gameObject.SetActive(false);
    }
    public void Initialize(string newTitle = "", string newMessage = "", string okText = "OK", System.Action okAction = null, string cancelText = "Cancel", System.Action cancelAction = null, UIIconType newType = UIIconType.None, UnityEngine.GameObject selectedOnDismissal = null, string newID = "") {
        dialogID = newID;
        SetType(newType);
        // Without an explicit target, focus returns to whatever was selected when Initialize ran.
        selectedNext = selectedOnDismissal == null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : selectedOnDismissal;
        titleText.text = newTitle.ToUpper();
        messageText.text = newMessage;
        okButton.GetComponentInChildren<UnityEngine.UI.Text>().text = okText;
        // The OK button is hidden entirely when there is no OK action.
        okButton.gameObject.SetActive(okAction != null);
        if (okAction != null) {
            okButton.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
                PerformAction(okAction);
            } ));
        }
        if (cancelAction == null) {
            // Cancel always has a handler; by default it simply dismisses the dialog.
            cancelAction = new System.Action(Dismiss);
        }
        cancelButton.GetComponentInChildren<UnityEngine.UI.Text>().text = cancelText;
        cancelButton.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            PerformAction(cancelAction);
        } ));
    }
    private void SetType(UIIconType newType) {
        type = newType;
        icon.SetType(type);
    }
    public void Show() {
        ChoiceDialog[] dialogs = UnityEngine.Object.FindObjectsOfType<ChoiceDialog>();
        {
            ChoiceDialog dialog;
            int i = dialogs.Length - 1;
            for (; i >= 0; i--) {
                dialog = dialogs[i];
                if (dialog != this) {
                    selectedNext = dialog.selectedNext;
                    dialog.Dismiss();
                }
            }
        }
        base.gameObject.SetActive(true);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cancelButton.gameObject);
        transitioner.Transition(true);
    }
    public void Dismiss() {
        Dismiss(true);
    }
    private void Dismiss(bool updateSelection) {
        System.Collections.Hashtable data = new System.Collections.Hashtable();
        data.Add("dialog", this);
        EventManager.shared.TriggerEvent(Notifications.ChoiceDialogDismissedEvent, data);
        if (updateSelection) {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(selectedNext);
            selectedNext = null;
        }
        UnityEngine.Object.Destroy(base.gameObject);
    }
    private void PerformAction(System.Action action = null) {
        if (action == null) {
            return;
        }
        // Disabling interaction blocks further presses while the action runs. Selection is
        // restored before the action is invoked.
        container.interactable = false;
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(selectedNext);
        action.Invoke();
        // Delegate equality compares target and method, so the default cancel handler, which
        // already dismissed with selection, is not dismissed twice. Any other action is followed
        // by Dismiss(false), because selection was already set above.
        if (action != new System.Action(Dismiss)) {
            Dismiss(false);
        }
    }
}
