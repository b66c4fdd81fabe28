/*
 * When a client starts, plays the error sound, tints the sprite with the synced color and starts
 * the flasher.
 */
using UnityEngine;
using UnityEngine.Networking;
using QUAMEBEX;

public class ErrorMarker : NetworkBehaviour
{
	public AudioEvent errorAudio;

	[SyncVar]
	[HideInInspector]
	public Color color;

	private Flasher flasher;
	private SpriteRenderer spriteRenderer;

	private void Awake()
	{
		flasher = GetComponent<Flasher>();
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		AudioManager.Play(errorAudio, transform.position);
		// color is a SyncVar, so it holds the server's value by the time OnStartClient runs.
		spriteRenderer.color = color;
		flasher.Flash(-1);
	}

	// weaver-generated SyncVar setters (UNet)
	public Color Networkcolor { get { return color; } set { color = value; } }
}
