// The scene contents that Unity would load from the scene files (not written): each scene the code names,
// with the objects it holds. Tests call the same registration.
using UnityEngine;
using UnityEngine.StandIn;

public static class Scenes {
    public static void Register() {
        Engine.RegisterScene("Boot", Boot);
    }

    // Build index 0: the persistent managers, EventManager first.
    static void Boot() {
        var managers = new GameObject("Managers");
        managers.AddComponent<EventManager>();
    }
}
