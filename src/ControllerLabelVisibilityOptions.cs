/// <summary>
/// Choices for when controller labels show: always, never, keyboard or device.
/// </summary>
public enum ControllerLabelVisibilityOptions
{
    Always,
    Never,
    Keyboard,
    Device
}
