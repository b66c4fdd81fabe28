// Stand-in's input source (not a Rewired type): typed commands press keys on the keyboard device. Player n (1-4)
// is the person at keyboard layout "Player n": an action presses the key that layout binds to it (as held by
// Rewired player n-1, where remapping edits it), or else the System layout's key (Escape, Return). The key reaches
// whichever Rewired player has that layout enabled: player n-1 at first, the Assigner on the join screen, then
// the player slot that person joined. Keys are digital: a value's sign picks the axis pole.
//   <n> <Action>               press for one frame        e.g. "1 Submit"
//   <n> <Action> hold <frames> hold                       e.g. "1 Fire hold 10"
//   <n> <Action> <value> [<frames>]  hold an axis (1 frame by default; 0 releases)  e.g. "2 Move Horizontal 1 30"
//   <n> <Action> release       release
//   key <KeyCode> [<frames>]   press a key by its Unity name, e.g. "key Return", "key A", "key Alpha4"
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Rewired.StandIn {
    public static class TypedInput {
        public static bool Execute(string line) {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            if (words.Length >= 2 && words[0] == "key") {
                KeyCode key;
                if (!char.IsLetter(words[1][0]) || !Enum.TryParse(words[1], true, out key)
                    || words.Length > 3 || words.Length == 3 && !int.TryParse(words[2], out frames) || frames < 1) {
                    return false;
                }
                ReInput.controllers.Keyboard.Hold(key, frames);
                return true;
            }
            int player;
            if (words.Length < 2 || !int.TryParse(words[0], out player)) {
                return false;
            }
            for (int n = words.Length - 1; n >= 1; n--) {
                int actionId = InputConfig.ActionId(string.Join(" ", words, 1, n));
                if (actionId < 0) {
                    continue;
                }
                string action = InputConfig.Actions[actionId];
                string[] rest = words.Skip(n + 1).ToArray();
                float value = 1;
                if (rest.Length == 1 && rest[0] == "release") {
                    return Feed(player, action, 0, 0);
                }
                if (rest.Length == 2 && rest[0] == "hold") {
                    return int.TryParse(rest[1], out frames) && Feed(player, action, 1, frames);
                }
                if (rest.Length > 2 || rest.Length > 0 && !float.TryParse(rest[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                    || rest.Length == 2 && !int.TryParse(rest[1], out frames)) {
                    return false;
                }
                return Feed(player, action, value, frames);
            }
            return false;
        }

        public static void Hold(int player, string action, float value, int frames) {
            if (!Feed(player, action, value, frames)) {
                throw new ArgumentException("player " + player + " has no key for " + action + " " + value + " (" + frames + " frames)");
            }
        }

        static bool Feed(int player, string action, float value, int frames) {
            int actionId = InputConfig.ActionId(action);
            if (actionId < 0 || player < 1 || player > 4 || value != 0 && frames < 1) {
                return false;
            }
            List<ActionElementMap> keys = Bindings(ReInput.players.GetPlayer(player - 1), "Player " + player, actionId, value);
            if (keys.Count == 0) {
                keys = Bindings(ReInput.players.GetSystemPlayer(), "System", actionId, value);
            }
            Keyboard keyboard = ReInput.controllers.Keyboard;
            foreach (ActionElementMap key in keys) {
                if (value == 0) {
                    keyboard.Release(key.keyCode);
                } else {
                    keyboard.Hold(key.keyCode, frames);
                }
            }
            return keys.Count > 0;
        }

        static List<ActionElementMap> Bindings(Player holder, string layout, int actionId, float value) {
            ControllerMap map = holder.controllers.maps.GetMap(ControllerType.Keyboard, 0, "Default", layout);
            if (map == null) {
                return new List<ActionElementMap>();
            }
            return map.GetElementMaps().Where(e => e.actionId == actionId
                && (value == 0 || (e.axisContribution == Pole.Negative) == (value < 0))).ToList();
        }
    }
}
