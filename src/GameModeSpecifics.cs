/*
 * Destroys this object on Awake unless the current game mode's title matches one in
 * limitedToGameModes. An empty list, or shouldLimit turned off, keeps the object.
 */
using UnityEngine;

public class GameModeSpecifics : MonoBehaviour
{
    public GameMode[] limitedToGameModes;
    public bool shouldLimit = true;

    void Awake()
    {
        if (!shouldLimit)
        {
            return;
        }

        bool shouldEnable = limitedToGameModes.Length == 0;
        for (int i = 0; i < limitedToGameModes.Length; i++)
        {
            var gameMode = limitedToGameModes[i];
            // Titles are compared rather than references, so separate GameMode instances with
            // equal titles match; a match also needs a selectedGameMode of zero or more.
            if (GameState.shared.mods.selectedGameMode >= 0 && DataManager.shared.CurrentGameMode.Title(false) == gameMode.Title(false))
            {
                shouldEnable = true;
            }
        }

        if (!shouldEnable)
        {
            Destroy(gameObject);
            return;
        }
    }
}
