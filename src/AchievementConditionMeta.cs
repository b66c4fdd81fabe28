// What the UI shows about a stat (AchievementConditionType.GetMeta()): Title names its locale entry "stat-<Title>".
public class AchievementConditionMeta
{
	public string Title;
}

public static class AchievementConditionTypeExtensions
{
	public static AchievementConditionMeta GetMeta(this AchievementConditionType type)
	{
		return new AchievementConditionMeta() { Title = type.ToString() };
	}
}
