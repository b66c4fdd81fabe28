using UnityEngine.EventSystems;
using UnityEngine.UI;

// The title menu: each button's onClick calls GoToScene with the scene it opens ("Exit" quits the game).
public class TitleController : MenuController
{
    public Selectable firstSelected;

    void Start()
    {
        ControllerManager.shared.Reset();
        EventSystem.current.SetSelectedGameObject(firstSelected.gameObject);
    }

    public void GoToScene(string scene)
    {
        SetNextScene(scene);
    }
}
