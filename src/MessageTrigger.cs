/*
 * When a collider tagged as the player enters, shows a five-second message bubble at location and
 * disables this object's colliders. It re-enables them after retriggerTime if that is positive,
 * otherwise it fires once.
 */
using UnityEngine;
using System.Linq;

public class MessageTrigger : MonoBehaviour
{
  public string message = string.Empty;
  public string localeKey = "bubbleMessages";
  public string localeSubkey = string.Empty;
  public Vector3 location = Vector3.zero;
  public float retriggerTime = -1;

  Collider2D[] colliders;
  SpriteRenderer spriteRenderer;

  void Awake()
  {
    colliders = GetComponentsInChildren<Collider2D>();
    spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    spriteRenderer.enabled = false;
  }

  void ToggleColliders(bool enabled)
  {
    colliders.ToList().ForEach(c => { c.enabled = enabled; });
  }

  void ReEnable()
  {
    ToggleColliders(true);
  }

  void OnTriggerEnter2D(Collider2D other)
  {
    if (!other.CompareTag(Constants.Tag_Player))
      return;

    ToggleColliders(false);
    if (!string.IsNullOrEmpty(localeSubkey))
      message = LocaleManager.Value(localeKey, localeSubkey);

    var bubbleObject = UIManager.BubbleMessage(message, 5f);
    bubbleObject.transform.position = location;

    if (retriggerTime > 0f)
      Invoke("ReEnable", retriggerTime);
  }
}
