// Rewired action names.
public static class Options
{
    /// <summary>
    /// Action names passed as strings to the input calls; OptionItem uses the same literals "Left"
    /// and "Right".
    /// </summary>
    public static class Input
    {
        public const string Submit = "Submit";
        public const string Cancel = "Cancel";
        public const string Start = "Start";
        public const string Escape = "Escape";
        public const string Left = "Left";
        public const string Right = "Right";
    }
}
