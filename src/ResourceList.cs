using UnityEngine;

// Names of the assets in each Resources folder, since Resources cannot be listed at run time.
public class ResourceList : ScriptableObject
{
    [System.Serializable]
    public class Folder
    {
        public string key;
        public string[] values;
    }

    public Folder[] folders;

    public string[] ValuesForKey(string key)
    {
        for (int i = 0; i < folders.Length; i++) {
            if (folders[i].key == key) {
                return folders[i].values;
            }
        }
        return new string[0];
    }
}
