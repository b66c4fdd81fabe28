using UnityEngine;

// tries to restore vales on an object when that object is re-enabled

public class Resetters : MonoBehaviour
{
    public bool resetLocalScale;
    
    // PRIVATE -----
    
    void OnEnable()
    {
        // Runs on every re-enable, so any scale set before the object was disabled is discarded.
        if (resetLocalScale) transform.localScale = Vector3.one;
    }
}
