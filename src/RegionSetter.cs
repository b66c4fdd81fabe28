/*
 * Binds the network region option to NetManager's region list. Decrement and increment are enabled
 * only inside the list bounds, and the option shows the saved region preference. Each step saves
 * the new region key and announces it through an event, which in turn redraws this option.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class RegionSetter : MonoBehaviour {

    public OptionItem regionOption;

    int maxRegionIndex;

    // Use this for initialization
    void Awake() {
        maxRegionIndex = NetManager.REGIONS.Count() -1;
        EventManager.shared.StartListening(this, Notifications.NetRegionChangedEvent, new System.Action<Hashtable>(UpdateUI));
    }

    void Start() {
        UpdateUI();
    }

    void UpdateUI(Hashtable data = null) {
        regionOption.SetCanDecrement(NetManager.shared.CurrentRegionIndex() > 0);
        regionOption.SetCanIncrement(NetManager.shared.CurrentRegionIndex() < maxRegionIndex);
        regionOption.SetValue(PreferencesManager.GetString(PreferencesManager.netRegion));
    }

    public void UpdateRegion(int increment) {
        int regionIndex = NetManager.shared.CurrentRegionIndex();
        // Steps happen only away from the matching bound and the result is clamped, so -1 from
        // index 0 stays at 0, and +2 from one below maxRegionIndex lands on maxRegionIndex.
        if(increment < 0 && regionIndex > 0) {
            regionIndex = regionIndex + increment;
        }
        else if(increment > 0 && regionIndex < maxRegionIndex) {
            regionIndex = regionIndex + increment;
        }

        if(regionIndex < 0) regionIndex = 0;
        if(regionIndex > maxRegionIndex) regionIndex = maxRegionIndex;

        PreferencesManager.SetString(PreferencesManager.netRegion, NetManager.REGIONS[regionIndex].Key);
        // The event carries both the region key and its index.
        EventManager.shared.TriggerEvent(Notifications.NetRegionChangedEvent, new Hashtable() {
            {"regionCode", NetManager.REGIONS[regionIndex].Key},
            {"regionIndex", regionIndex}
        });
    }
}
