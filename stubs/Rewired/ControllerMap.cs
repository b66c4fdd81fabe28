// Stand-in for Rewired's controller maps (ControllerMap, ActionElementMap, ElementAssignment) and for the game's
// Rewired Input Manager data: the actions by id (InputActionType's order, then the two movement axes) and the
// default keyboard maps, category "Default", one layout per local player and one for the System player (Start,
// Escape and the menus' Cancel/Left/Right, which still answer while the player layouts sit with a non-playing
// Assigner). A key bound to Up/Down/Left/Right also drives the movement axis that way. Maps save to and load from XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired {
    public enum Pole {
        Positive = 0,
        Negative = 1
    }

    /// <summary>
    /// Only None is here. Rewired's ModifierKeyFlags also has flags for modifier keys such as
    /// Shift.
    /// </summary>
    public enum ModifierKeyFlags {
        None = 0
    }

    static class InputConfig {
        internal static readonly string[] Actions = {
            "Submit", "Cancel", "Start", "Escape", "Fire", "Ability", "Pause", "Right", "Left", "Up", "Down",
            "Move Horizontal", "Move Vertical"
        };
        internal static readonly List<string> Categories = new List<string> { "Default" };
        internal static readonly List<string> Layouts = new List<string> { "Player 1", "Player 2", "Player 3", "Player 4", "System" };
        static readonly string[] KeyboardLayouts = {
            "Up=W Left=A Down=S Right=D Fire=F Ability=G Submit=E Cancel=Q Start=Tab",
            "Up=I Left=J Down=K Right=L Fire=O Ability=P Submit=U Cancel=Y Start=H",
            "Up=UpArrow Left=LeftArrow Down=DownArrow Right=RightArrow Fire=RightControl Ability=RightShift Submit=Space Cancel=LeftControl Start=LeftShift",
            "Up=T Left=C Down=V Right=B Fire=N Ability=M Submit=R Cancel=X Start=Z",
            "Start=Return Escape=Escape Cancel=Escape Left=LeftArrow Right=RightArrow"
        };

        internal static int ActionId(string name) {
            return Array.FindIndex(Actions, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static int Id(List<string> names, string name) {
            if (!names.Contains(name)) {
                names.Add(name);
            }
            return names.IndexOf(name);
        }

        // A map with the default bindings of a layout (none for a joystick layout).
        internal static ControllerMap DefaultMap(ControllerType type, int controllerId, string category, string layout) {
            ControllerMap map = new ControllerMap(type, controllerId, Id(Categories, category), Id(Layouts, layout));
            int index = Layouts.IndexOf(layout);
            if (type == ControllerType.Keyboard && index < KeyboardLayouts.Length) {
                foreach (string binding in KeyboardLayouts[index].Split(' ')) {
                    string[] pair = binding.Split('=');
                    map.Bind(pair[0], Enum.Parse<KeyCode>(pair[1]));
                }
            }
            return map;
        }

        // Each local player and the Assigner hold every player layout (their own enabled), the System player its own.
        internal static List<ControllerMap> DefaultKeyboardMaps(int playerId) {
            List<ControllerMap> maps = new List<ControllerMap>();
            if (playerId == ReInput.SystemPlayerId) {
                maps.Add(DefaultMap(ControllerType.Keyboard, 0, "Default", "System"));
                return maps;
            }
            for (int i = 0; i < 4; i++) {
                maps.Add(DefaultMap(ControllerType.Keyboard, 0, "Default", Layouts[i]));
                maps[i].enabled = playerId == i;
            }
            return maps;
        }
    }

    public class ControllerMap {
        static int nextId;
        internal readonly int id = ++nextId;
        internal readonly ControllerType type;
        internal readonly int controllerId;
        readonly List<ActionElementMap> elements = new List<ActionElementMap>();

        internal ControllerMap(ControllerType type, int controllerId, int categoryId, int layoutId) {
            this.type = type;
            this.controllerId = controllerId;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
            enabled = true;
        }

        public bool enabled { get; set; }
        public int categoryId { get; }
        public int layoutId { get; }

        public ActionElementMap[] GetElementMaps() {
            return elements.ToArray();
        }

        public ActionElementMap[] GetElementMapsWithAction(string actionName) {
            return ElementMapsWithAction(actionName).ToArray();
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName) {
            int actionId = InputConfig.ActionId(actionName);
            return elements.Where(e => e.actionId == actionId).ToList();
        }

        public ActionElementMap GetFirstElementMapWithAction(string actionName) {
            return ElementMapsWithAction(actionName).FirstOrDefault();
        }

        public bool ReplaceElementMap(ElementAssignment elementAssignment) {
            ActionElementMap element = elements.Find(e => e.id == elementAssignment.elementMapId);
            if (element == null) {
                return false;
            }
            element.keyCode = elementAssignment.keyboardKey;
            element.modifierKeyFlags = elementAssignment.modifierKeyFlags;
            element.actionId = elementAssignment.actionId;
            element.axisContribution = elementAssignment.axisContribution;
            return true;
        }

        public string ToXmlString() {
            return new XElement("ControllerMap",
                new XAttribute("category", InputConfig.Categories[categoryId]),
                new XAttribute("layout", InputConfig.Layouts[layoutId]),
                elements.Select(e => new XElement("ActionElementMap",
                    new XAttribute("actionId", e.actionId),
                    new XAttribute("key", e.keyCode),
                    new XAttribute("axisContribution", e.axisContribution),
                    new XAttribute("modifierKeyFlags", e.modifierKeyFlags)))).ToString();
        }

        internal static ControllerMap FromXml(ControllerType type, int controllerId, string xml) {
            XElement root = XElement.Parse(xml);
            ControllerMap map = new ControllerMap(type, controllerId,
                InputConfig.Id(InputConfig.Categories, (string)root.Attribute("category")),
                InputConfig.Id(InputConfig.Layouts, (string)root.Attribute("layout")));
            foreach (XElement e in root.Elements("ActionElementMap")) {
                map.elements.Add(new ActionElementMap((int)e.Attribute("actionId"),
                    Enum.Parse<KeyCode>((string)e.Attribute("key")),
                    Enum.Parse<Pole>((string)e.Attribute("axisContribution")),
                    Enum.Parse<ModifierKeyFlags>((string)e.Attribute("modifierKeyFlags"))));
            }
            return map;
        }

        internal void Bind(string action, KeyCode key) {
            elements.Add(new ActionElementMap(InputConfig.ActionId(action), key, Pole.Positive, ModifierKeyFlags.None));
            string axis = action == "Left" || action == "Right" ? "Move Horizontal" : action == "Up" || action == "Down" ? "Move Vertical" : null;
            if (axis != null) {
                Pole pole = action == "Left" || action == "Down" ? Pole.Negative : Pole.Positive;
                elements.Add(new ActionElementMap(InputConfig.ActionId(axis), key, pole, ModifierKeyFlags.None));
            }
        }

        // The action's value from the keys held now: +1 or -1 per held key bound to it, by its pole.
        internal float Value(int actionId, Keyboard keyboard) {
            float value = 0;
            foreach (ActionElementMap e in elements) {
                if (e.actionId == actionId && keyboard.GetKey(e.keyCode)) {
                    value += e.axisContribution == Pole.Negative ? -1 : 1;
                }
            }
            return value;
        }
    }

    public class ActionElementMap {
        static int nextId;

        internal ActionElementMap(int actionId, KeyCode keyCode, Pole axisContribution, ModifierKeyFlags modifierKeyFlags) {
            id = ++nextId;
            this.actionId = actionId;
            this.keyCode = keyCode;
            this.axisContribution = axisContribution;
            this.modifierKeyFlags = modifierKeyFlags;
        }

        public int id { get; }
        public int actionId { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public ModifierKeyFlags modifierKeyFlags { get; internal set; }

        // Rewired's key names: "W", "Space", "Up Arrow", "Left Shift", "1".
        public string elementIdentifierName {
            get {
                string name = keyCode.ToString();
                if (name.StartsWith("Alpha", StringComparison.Ordinal)) {
                    return name.Substring(5);
                }
                for (int i = name.Length - 1; i > 0; i--) {
                    if (char.IsUpper(name[i])) {
                        name = name.Insert(i, " ");
                    }
                }
                return name;
            }
        }
    }

    public struct ElementAssignment {
        public int elementMapId;
        public KeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;
        public int actionId;
        public Pole axisContribution;

        public ElementAssignment(KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution) {
            elementMapId = -1;
            this.keyboardKey = keyboardKey;
            this.modifierKeyFlags = modifierKeyFlags;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
        }
    }
}
