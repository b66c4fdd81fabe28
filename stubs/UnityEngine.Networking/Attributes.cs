// Stand-in for UNet's script attributes (headless): markers only. Without the weaver, [Command], [ClientRpc] and
// [TargetRpc] methods are plain calls, which is what a host does for its own objects; [SyncVar] fields are plain fields.
using System;

namespace UnityEngine.Networking {
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute {
    }
}
