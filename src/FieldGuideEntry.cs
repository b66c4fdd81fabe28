/*
 * Fills a title label and a description label from two locale key/subkey pairs set on the
 * component; both are set only once, in Start.
 */
using QUAMEBEX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A field guide entry.
/// </summary>
public class FieldGuideEntry : MonoBehaviour
{
    public Text titleLabel;
    public Text descriptionLabel;
    public KeySubkey titleIDs;
    public KeySubkey descriptionIDs;

    // Unity Method.
    void Start()
    {
        titleLabel.text = LocaleManager.Value( titleIDs.key, titleIDs.subkey );
        descriptionLabel.text = LocaleManager.Value( descriptionIDs.key, descriptionIDs.subkey );
    }
}
