// The start: plays the Unity player's part. Registers the scenes, loads the boot scene (build index 0), runs
// frames and takes typed commands from standard input, one a line (README): an input command for a player,
// "wait N", "show" (the scene, the selected widget with a scrollbar's value, and the texts), "quit". At the end of
// input it runs its remaining frames and exits; it exits as well when the game quits (the title's Exit).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static class Program {
    public const int RemainingFrames = 60;

    public static int Main(string[] args) {
        Scenes.Register();
        SceneManager.LoadScene(0);
        // One frame runs first so the boot scene loaded just above is live before the first
        // command is read.
        Engine.Step();
        string line;
        while ((line = Console.ReadLine()) != null) {
            // The title's Exit is checked after every command, so input still waiting after it is
            // never read.
            if (!Command(line.Trim()) || Engine.QuitRequested) {
                return 0;
            }
        }
        // At the end of input, at most RemainingFrames (60) more frames run, fewer if the game
        // quits in between.
        for (int i = 0; i < RemainingFrames && !Engine.QuitRequested; i++) {
            Engine.Step();
        }
        return 0;
    }

    // Carries out one typed command; false when it asks to quit.
    public static bool Command(string line) {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # after trimming are skipped.
        if (words.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) {
            return true;
        }
        switch (words[0]) {
        case "quit":
            return false;
        case "wait":
            int frames = 1;
            // A bare "wait" runs one frame. A count that doesn't parse leaves the switch and goes
            // on to the typed input commands like any other line.
            if (words.Length == 1 || int.TryParse(words[1], out frames)) {
                Engine.Run(frames);
                return true;
            }
            break;
        case "show":
            Show();
            return true;
        }
        // Only a command the typed input accepts advances a frame.
        if (Rewired.StandIn.TypedInput.Execute(line)) {
            Engine.Step();
        } else {
            Console.WriteLine("Unknown command: " + line);
        }
        return true;
    }

    static void Show() {
        GameObject selected = UnityEngine.EventSystems.EventSystem.current == null ? null : UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        UnityEngine.UI.Scrollbar scrollbar = selected == null ? null : selected.GetComponent<UnityEngine.UI.Scrollbar>();
        Console.WriteLine("[" + SceneManager.GetActiveScene().name + "]" + (selected == null ? "" : " selected: " + selected.name)
            + (scrollbar == null ? "" : " " + scrollbar.value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
        foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>()) {
            if (text.enabled && !string.IsNullOrEmpty(text.text)) {
                Console.WriteLine("  " + text.gameObject.name + ": " + text.text.Replace("\n", " | "));
            }
        }
    }
}
