/// <summary>
/// Training result: None at -1, Failed at zero, Passed at one.
/// </summary>
public enum QUAMEBEXTrainingOutcome
{
    None = -1,
    Failed = 0,
    Passed = 1
}
