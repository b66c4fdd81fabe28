/*
 * Fills a UI text label from a locale key and subkey, and swaps a sprite to the one listed for the
 * current locale. Start applies both once and, unless onlyOnce is set, listens for locale changes
 * to apply them again. The event's Hashtable is passed along but never read.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LocaleListener : MonoBehaviour
{
    public Text textLabel;
    [Header("Text")]
    public string key = string.Empty;
    public string subkey = string.Empty;
    public bool capitalize = false;
    public bool onlyOnce = false;

    [Header("Sprite")]
    public SpriteRenderer spriteRenderer = null;
    public LocalizedSprite[] localizedSprites;

    void Start()
    {
        UpdateLocalizedItems();

        if (!onlyOnce)
        {
            EventManager.shared.StartListening(this, Notifications.LocaleChangedEvent, UpdateLocalizedItems);
        }
    }

    void UpdateLocalizedItems(System.Collections.Hashtable data = null)
    {
        UpdateText(data);
        UpdateSprite(data);
    }

    public string GetText(System.Collections.Hashtable data = null)
    {
        string val = string.Empty;
        // Both key and subkey must be set; if either is empty, the result is an empty string.
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(subkey))
        {
            return val;
        }

        val = LocaleManager.Value(key, subkey);
        // ToUpper without arguments uses the current culture's casing rules.
        return capitalize ? val.ToUpper() : val;
    }

    void UpdateText(System.Collections.Hashtable data = null)
    {
        // When the key or subkey is empty, the label is left as it is rather than cleared.
        if (textLabel == null || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(subkey))
        {
            return;
        }

        textLabel.text = GetText(data);
    }

    void UpdateSprite(System.Collections.Hashtable data = null)
    {
        if(spriteRenderer == null)
        {
            return;
        }

        // The first entry for the current locale wins; with no match, the sprite stays unchanged.
        for (int i = 0; i < localizedSprites.Length; i++)
        {
            if (localizedSprites[i].locale == LocaleManager.locale)
            {
                spriteRenderer.sprite = localizedSprites[i].sprite;
                break;
            }
        }
    }
}
