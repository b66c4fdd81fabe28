// Stand-in for Rewired's controllers (Controller, Keyboard, Joystick) and the small types that describe them.
// The keyboard keeps the keys held this frame and last frame; a key held for n frames (Hold) is down during the
// next n frames, after one frame up if it was down in the last frame, so that every hold is a new press.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired {
    public enum ControllerType {
        Keyboard = 0,
        Joystick = 2
    }

    public class Controller {
        internal Controller(ControllerType type, int id, string name) {
            this.type = type;
            this.id = id;
            this.name = name;
        }

        public ControllerType type { get; }
        public int id { get; }
        public string name { get; }
    }

    public class ControllerWithAxes : Controller {
        internal ControllerWithAxes(ControllerType type, int id, string name) : base(type, id, name) {
        }
    }

    public sealed class Joystick : ControllerWithAxes {
        internal Joystick(int id, string name) : base(ControllerType.Joystick, id, name) {
        }

        /// <summary>
        /// Nothing sets these, so a joystick here always reports no vibration support and zero
        /// motors, while Rewired reads both from the device.
        /// </summary>
        public bool supportsVibration { get; }
        public int vibrationMotorCount { get; }

        /// <summary>
        /// The body is empty, so no motor runs, whereas Rewired drives the joystick's vibration
        /// motors.
        /// </summary>
        public void SetVibration(float leftMotorLevel, float rightMotorLevel, float leftMotorDuration, float rightMotorDuration) {
        }
    }

    public sealed class Keyboard : Controller {
        readonly Dictionary<KeyCode, int[]> holds = new Dictionary<KeyCode, int[]>();
        HashSet<KeyCode> down = new HashSet<KeyCode>();
        HashSet<KeyCode> wasDown = new HashSet<KeyCode>();

        internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard") {
        }

        public bool GetKeyDown(KeyCode keyCode) {
            return down.Contains(keyCode) && !wasDown.Contains(keyCode);
        }

        public ControllerPollingInfo PollForFirstKey() {
            return new ControllerPollingInfo(down.Count == 0 ? KeyCode.None : down.First());
        }

        internal bool GetKey(KeyCode keyCode) {
            return down.Contains(keyCode);
        }

        internal void Hold(KeyCode key, int frames) {
            int[] hold;
            if (holds.TryGetValue(key, out hold)) {
                hold[1] = frames;
            } else {
                holds[key] = new int[] { down.Contains(key) ? 1 : 0, frames };
            }
        }

        internal void Release(KeyCode key) {
            holds.Remove(key);
        }

        internal void Latch() {
            wasDown = down;
            down = new HashSet<KeyCode>();
            foreach (KeyValuePair<KeyCode, int[]> hold in holds.ToList()) {
                if (hold.Value[0] > 0) {
                    hold.Value[0]--;
                    continue;
                }
                down.Add(hold.Key);
                if (--hold.Value[1] <= 0) {
                    holds.Remove(hold.Key);
                }
            }
        }
    }

    public struct ControllerPollingInfo {
        internal ControllerPollingInfo(KeyCode key) {
            keyboardKey = key;
        }

        public KeyCode keyboardKey { get; }
    }

    public class ControllerStatusChangedEventArgs {
        /// <summary>
        /// Nothing sets this, so it is always null here.
        /// </summary>
        public string name { get; }
    }

    public struct InputActionSourceData {
        internal InputActionSourceData(Controller controller, ControllerMap controllerMap) {
            this.controller = controller;
            this.controllerMap = controllerMap;
        }

        public Controller controller { get; }
        public ControllerMap controllerMap { get; }
    }
}
