/*
 * When enabled, tints the first destruction effect with the sprite's color. After 0.1s it spawns
 * the destruction effects and deactivates itself.
 */
using UnityEngine;
using System.Collections;
using QUAMEBEX;

public class Explosion : MonoBehaviour
{
	private WaitForSeconds beatWait;

	private DestructionEffects destructionEffects;
	private SpriteRenderer spriteRenderer;

	private void Awake()
	{
		// Created once and reused on each enable to avoid allocating a new wait.
		beatWait = new WaitForSeconds(0.1f);
		destructionEffects = GetComponent<DestructionEffects>();
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	private void OnEnable()
	{
		destructionEffects.destructionEffects[0].colorTint = spriteRenderer.color;
		StartCoroutine(Explode());
	}

	private IEnumerator Explode()
	{
		yield return beatWait;
		destructionEffects.SpawnEffects(transform.position);
		// Deactivating lets the object be enabled again, which restarts the explosion.
		gameObject.SetActive(false);
	}
}
