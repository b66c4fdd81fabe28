// Stand-in for Rewired.ReInput (headless): the Input Manager, ready from first use. It holds the players the game's
// configuration defines (Player0..Player3, "Assigner" and the System player) and one device, the keyboard, fed by
// Rewired.StandIn.TypedInput. At the start of each frame the keyboard latches its keys, then every player its
// actions. No joystick is ever connected, so the connection events never fire.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace Rewired {
    public static class ReInput {
        internal const int SystemPlayerId = 9999999;
        static PlayerHelper playerHelper;
        static ControllerHelper controllerHelper;

        static ReInput() {
            Engine.FrameStarted += () => {
                if (playerHelper != null) {
                    controllerHelper.Keyboard.Latch();
                    foreach (Player player in playerHelper.all) {
                        player.Latch();
                    }
                }
            };
            Engine.Resetting += () => {
                playerHelper = null;
                controllerHelper = null;
                ControllerConnectedEvent = null;
                ControllerDisconnectedEvent = null;
            };
        }

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static bool isReady {
            get { return players != null; }
        }

        public static PlayerHelper players {
            get {
                StartUp();
                return playerHelper;
            }
        }

        public static ControllerHelper controllers {
            get {
                StartUp();
                return controllerHelper;
            }
        }

        static void StartUp() {
            if (playerHelper == null) {
                controllerHelper = new ControllerHelper();
                playerHelper = new PlayerHelper();
            }
        }

        public sealed class PlayerHelper {
            internal readonly List<Player> all = new List<Player>();

            internal PlayerHelper() {
                for (int i = 0; i < 4; i++) {
                    all.Add(new Player(i, "Player" + i));
                }
                all.Add(new Player(4, "Assigner"));
                all.Add(new Player(SystemPlayerId, "System"));
            }

            public IList<Player> AllPlayers {
                get { return all.AsReadOnly(); }
            }

            public IList<Player> GetPlayers(bool includeSystemPlayer = false) {
                return all.Where(p => includeSystemPlayer || p.id != SystemPlayerId).ToList().AsReadOnly();
            }

            public Player GetPlayer(int playerId) {
                return all.Find(p => p.id == playerId);
            }

            public Player GetPlayer(string name) {
                return all.Find(p => p.name == name);
            }

            public Player GetSystemPlayer() {
                return GetPlayer(SystemPlayerId);
            }
        }

        public sealed class ControllerHelper {
            internal ControllerHelper() {
            }

            public Keyboard Keyboard { get; } = new Keyboard();

            public IList<Joystick> Joysticks {
                get { return Array.Empty<Joystick>(); }
            }

            // The keyboard is the only device, so it is the last one used.
            public Controller GetLastActiveController() {
                return Keyboard;
            }

            // Gives each unassigned joystick to a player; there are none.
            public int AutoAssignJoysticks() {
                return 0;
            }
        }
    }
}
