// Stand-in for Rewired.Player: its input is the sum of its enabled keyboard maps over the keys held, latched once
// per frame (GetButtonDown/Up compare this frame with the last). A player that is not playing gets no input; the
// System player always plays. It owns the keyboard always and joysticks when given them (none exist here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired {
    public class Player {
        readonly float[] now = new float[InputConfig.Actions.Length];
        readonly float[] last = new float[InputConfig.Actions.Length];
        internal readonly string name;
        bool playing = true;

        internal Player(int id, string name) {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(id);
            controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        }

        public int id { get; }
        public ControllerHelper controllers { get; }

        public bool isPlaying {
            get { return playing || id == ReInput.SystemPlayerId; }
            set { playing = value; }
        }

        public bool GetButton(string actionName) {
            return Value(now, actionName) > 0;
        }

        public bool GetButtonDown(string actionName) {
            return Value(now, actionName) > 0 && Value(last, actionName) <= 0;
        }

        public bool GetButtonUp(string actionName) {
            return Value(now, actionName) <= 0 && Value(last, actionName) > 0;
        }

        public float GetAxis(string actionName) {
            return Value(now, actionName);
        }

        // The axis crossed out of zero this frame: +1 or -1 by direction, else 0.
        internal int AxisTurned(string actionName) {
            float value = Value(now, actionName);
            float before = Value(last, actionName);
            return value > 0 && before <= 0 ? 1 : value < 0 && before >= 0 ? -1 : 0;
        }

        public IList<InputActionSourceData> GetCurrentInputSources(string actionName) {
            int actionId = InputConfig.ActionId(actionName);
            Keyboard keyboard = ReInput.controllers.Keyboard;
            // Only enabled keyboard maps are searched, so no joystick source is ever listed,
            // unlike Rewired, which lists every controller that gives the action.
            return controllers.maps.EnabledKeyboardMaps()
                .Where(m => isPlaying && actionId >= 0 && m.Value(actionId, keyboard) != 0)
                .Select(m => new InputActionSourceData(keyboard, m)).ToList();
        }

        static float Value(float[] values, string actionName) {
            int actionId = InputConfig.ActionId(actionName);
            return actionId < 0 ? 0 : values[actionId];
        }

        internal void Latch() {
            Array.Copy(now, last, now.Length);
            Keyboard keyboard = ReInput.controllers.Keyboard;
            for (int a = 0; a < now.Length; a++) {
                float value = 0;
                if (isPlaying) {
                    foreach (ControllerMap map in controllers.maps.EnabledKeyboardMaps()) {
                        value += map.Value(a, keyboard);
                    }
                }
                now[a] = Math.Clamp(value, -1, 1);
            }
        }

        public sealed class ControllerHelper {
            readonly List<Joystick> joysticks = new List<Joystick>();

            internal ControllerHelper(int playerId) {
                maps = new MapHelper(playerId);
            }

            public MapHelper maps { get; }
            public bool excludeFromControllerAutoAssignment { get; set; }

            public int joystickCount {
                get { return joysticks.Count; }
            }

            public IList<Joystick> Joysticks {
                get { return joysticks.ToArray(); }
            }

            // Only the keyboard ever gives input.
            public Controller GetLastActiveController() {
                return ReInput.controllers.Keyboard;
            }

            public Controller GetLastActiveController(ControllerType controllerType) {
                // A joystick request gives null even when the player holds joysticks, since only
                // the keyboard gives input here.
                return controllerType == ControllerType.Keyboard ? ReInput.controllers.Keyboard : null;
            }

            public T GetController<T>(int controllerId) where T : Controller {
                return joysticks.Find(j => j.id == controllerId) as T;
            }

            public bool ContainsController(Controller controller) {
                return controller is Keyboard || joysticks.Contains(controller as Joystick);
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers) {
                Joystick joystick = controller as Joystick;
                // A keyboard or any other non-joystick is ignored because every player here
                // already owns the keyboard, and adding a joystick the player already holds
                // changes nothing.
                if (joystick == null || joysticks.Contains(joystick)) {
                    return;
                }
                if (removeFromOtherPlayers) {
                    foreach (Player player in ReInput.players.AllPlayers) {
                        player.controllers.joysticks.Remove(joystick);
                    }
                }
                joysticks.Add(joystick);
            }

            /// <summary>
            /// A keyboard request does nothing, so the player keeps the keyboard, whereas Rewired
            /// would remove the keyboard from the player.
            /// </summary>
            public void ClearControllersOfType(ControllerType controllerType) {
                if (controllerType == ControllerType.Joystick) {
                    joysticks.Clear();
                }
            }

            public sealed class MapHelper {
                readonly List<ControllerMap> all = new List<ControllerMap>();
                readonly int playerId;

                internal MapHelper(int playerId) {
                    this.playerId = playerId;
                }

                internal IEnumerable<ControllerMap> EnabledKeyboardMaps() {
                    return all.Where(m => m.enabled && m.type == ControllerType.Keyboard);
                }

                public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) {
                    return all.Find(m => m.type == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
                }

                public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) {
                    return GetMap(controllerType, controllerId, InputConfig.Id(InputConfig.Categories, categoryName), InputConfig.Id(InputConfig.Layouts, layoutName));
                }

                public IEnumerable<ControllerMap> GetMaps(ControllerType controllerType, int controllerId) {
                    return all.Where(m => m.type == controllerType && m.controllerId == controllerId).ToList();
                }

                // Replaces the map of the same category and layout, which keeps its enabled state.
                public int AddMapFromXml(ControllerType controllerType, int controllerId, string xmlString) {
                    ControllerMap map = ControllerMap.FromXml(controllerType, controllerId, xmlString);
                    Put(map, false);
                    return map.id;
                }

                public void LoadDefaultMaps(ControllerType controllerType) {
                    all.RemoveAll(m => m.type == controllerType);
                    // Only keyboard defaults exist here, so loading the defaults of another type
                    // just removes that type's maps.
                    if (controllerType == ControllerType.Keyboard) {
                        all.AddRange(InputConfig.DefaultKeyboardMaps(playerId));
                    }
                }

                public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) {
                    Put(InputConfig.DefaultMap(controllerType, controllerId, categoryName, layoutName), true);
                }

                void Put(ControllerMap map, bool enabled) {
                    ControllerMap old = GetMap(map.type, map.controllerId, map.categoryId, map.layoutId);
                    map.enabled = enabled || old != null && old.enabled;
                    if (old == null) {
                        all.Add(map);
                    } else {
                        all[all.IndexOf(old)] = map;
                    }
                }

                public void SetAllMapsEnabled(bool state) {
                    SetEnabled(state, m => true);
                }

                public void SetAllMapsEnabled(bool state, ControllerType controllerType) {
                    SetEnabled(state, m => m.type == controllerType);
                }

                public void SetMapsEnabled(bool state, ControllerType controllerType, int categoryId) {
                    SetEnabled(state, m => m.type == controllerType && m.categoryId == categoryId);
                }

                public void SetMapsEnabled(bool state, ControllerType controllerType, string categoryName, string layoutName) {
                    int categoryId = InputConfig.Id(InputConfig.Categories, categoryName);
                    int layoutId = InputConfig.Id(InputConfig.Layouts, layoutName);
                    SetEnabled(state, m => m.type == controllerType && m.categoryId == categoryId && m.layoutId == layoutId);
                }

                void SetEnabled(bool state, Func<ControllerMap, bool> which) {
                    foreach (ControllerMap map in all.Where(which)) {
                        map.enabled = state;
                    }
                }
            }
        }
    }
}
