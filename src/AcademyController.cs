/*
 * Tracks which stage an academy session is in, entering Loading when the component starts;
 * SetState stores each new state and switches on it, with one case per state.
 */
using UnityEngine;
using UnityEngine.UI;

public class AcademyController : MonoBehaviour
{
    public Text levelLabel;

    private AcademyState state;

    // -

    private void Start()
    {
        SetState(AcademyState.Loading);
    }

    // -

    private void SetState(AcademyState newState)
    {
        // Setting the current state again is ignored, so a case only runs on a real change. Since
        // state starts at the enum's default value, a first call with that same value also returns
        // here.
        if (newState == state) { return; }

        state = newState;
        switch (state) {
            case AcademyState.Loading:
                break;

            case AcademyState.Active:
                break;

            case AcademyState.Defeat:
                break;

            case AcademyState.Victory:
                break;
        }
    }
}
