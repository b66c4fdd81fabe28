/*
 * Acts as a placeholder tile. On Start it hides its renderer and instantiates objectToSpawn at its
 * own position and rotation, registering it with the network server when networkSpawn is set. It
 * then passes the object to the overridable OnSpawn hook and destroys itself.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Tile_Spawner : Tile {

  [Header("Spawner Settings")]
  public GameObject objectToSpawn;
  public bool networkSpawn = false;

  public override void Start () {
    base.Start();

    // Disable the spawner
    GetComponent<Renderer>().enabled = false;

    // Spawn the gameobject
    GameObject go = SpawnObject();
    OnSpawn(go);

    // Delete itself
    Destroy(gameObject);
  }

  public virtual void OnSpawn (GameObject gameObject) {
  }

  GameObject SpawnObject () {
    GameObject go = Instantiate(objectToSpawn, transform.position, transform.rotation);

    if (networkSpawn) {
      NetworkServer.Spawn(go);
    }

    return go;
  }
}
