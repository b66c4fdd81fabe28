// Stand-in for the attributes and small enums of UnityEngine that the scripts name; the inspector ones only
// have to exist, RequireComponent is honoured by AddComponent.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        /// <summary>
        /// Unity's RequireComponent also has a third field, m_Type2, and a three-type constructor;
        /// this stub takes at most two types.
        /// </summary>
        public Type m_Type0;
        public Type m_Type1;

        public RequireComponent(Type requiredComponent) {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2) {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }

    public sealed class CreateAssetMenuAttribute : Attribute {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public class PropertyAttribute : Attribute {
    }

    public class HeaderAttribute : PropertyAttribute {
        public HeaderAttribute(string header) {
        }
    }

    public sealed class RangeAttribute : PropertyAttribute {
        /// <summary>
        /// The bounds are dropped here, whereas Unity's RangeAttribute keeps them in its min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max) {
        }
    }

    public sealed class TooltipAttribute : PropertyAttribute {
        public TooltipAttribute(string tooltip) {
        }
    }

    public sealed class SpaceAttribute : PropertyAttribute {
    }

    public sealed class TextAreaAttribute : PropertyAttribute {
        public TextAreaAttribute(int minLines, int maxLines) {
        }
    }

    public sealed class HideInInspector : Attribute {
    }

    public enum HideFlags {
        None = 0,
        HideAndDontSave = 61
    }

    public enum LogType {
        Error = 0,
        Warning = 2,
        Log = 3
    }

    public enum Space {
        World = 0,
        Self = 1
    }

    public enum ThreadPriority {
        Low = 0,
        Normal = 2
    }
}
