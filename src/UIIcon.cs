/*
 * Sets the required Image's sprite to the one UIManager gives for an icon type.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIIcon : MonoBehaviour
{
    public void SetType(UIIconType iconType)
    {
        GetComponent<Image>().sprite = UIManager.IconForType(iconType);
    }
}
