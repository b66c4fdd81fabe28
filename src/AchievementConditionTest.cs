// How an achievement's stat value is compared with its conditionValue.
public enum AchievementConditionTest
{
    AtLeast,
    Exactly,
    AtMost
}
