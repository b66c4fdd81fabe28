/*
 * Each time the object is enabled, schedules one controller vibration after `delay` seconds. It
 * uses the given intensity and duration.
 */
using UnityEngine;

using QUAMEBEX;
using Rewired;

public class OneShotVibration : MonoBehaviour 
{
	public PlayerIndex playerIndex = PlayerIndex.None;
	public float delay = 1f;
	public float intensity = 0.5f;
	public float duration = 0.5f;

	private void OnEnable()
	{
		Invoke ("Vibrate", delay);
	}

	private void Vibrate()
	{
		// `None` passes a null player to `ControllerVibrate`. Any other index is looked up through
		// `ControllerManager`.
		Rewired.Player player = (playerIndex == PlayerIndex.None) ? null : ControllerManager.shared.PlayerForIndex(playerIndex);
		ControllerManager.ControllerVibrate (player, intensity, duration);
	}
}
