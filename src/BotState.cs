// What a BotBehavior is doing.
public enum BotState {
	Idle,
	Seeking,
	Wandering,
	RunningAway,
	FiringAtTarget,
	ActivatingAbility,
	Dead
}
