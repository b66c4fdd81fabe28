using UnityEngine;

// Applies the screen preferences: fullscreen at the display's resolution, or a window that is a whole
// multiple of the native resolution (multiplier 0 = free size, the window is left as it is).
public static class AspectRatioManager
{
    public static void UpdateScreenResolution()
    {
        int multiplier = PreferencesManager.GetInt(PreferencesManager.resScale);

        if (PreferencesManager.GetBool(PreferencesManager.fullscreen)) {
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        } else if (multiplier > 0) {
            Screen.SetResolution(Constants.RESOLUTION_X * multiplier, Constants.RESOLUTION_Y * multiplier, false);
        } else {
            Screen.SetResolution(Screen.width, Screen.height, false);
        }

        if (EventManager.shared != null) {
            EventManager.shared.TriggerEvent(Notifications.ScreenResolutionChangedEvent);
        }
    }
}
