using UnityEngine;

// Sent by a Revealer powerup to each other live player: it flies to the player and, once there,
// keeps that player visible for revealTime.
public class Revealer : MonoBehaviour {
	public float speed = 8f;
	public float revealTime = 3f;

	PlayerController target;
	bool revealing;

	public void SetTarget(PlayerController newTarget) {
		target = newTarget;
	}

	void Update() {
		if (target == null || target.mortality.dead) {
			Destroy(gameObject);
			return;
		}

		transform.position = Vector3.MoveTowards(transform.position, target.transform.position, speed * Time.deltaTime);

		if (!revealing && Vector3.Distance(transform.position, target.transform.position) < 0.1f) {
			revealing = true;
			target.Show(revealTime);
			Destroy(gameObject, revealTime);
		}
	}
}
