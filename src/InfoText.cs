using UnityEngine;
using UnityEngine.UI;

// Show the game's version number.
public class InfoText : MonoBehaviour {

    public string location = null;
    // Cached references.
    private Text infoText = null;

    // Unity Method.
    void Awake()
    {
        // Cache Text reference.
        infoText = GetComponent<Text>();
    }

    // Unity Method.
    void Start()
    {
        infoText.text = "Invisigun Heroes\n";
        infoText.text += "Version: " + Version.String() + "\n";
        // A null location appends nothing.
        infoText.text += location;
    }
}
