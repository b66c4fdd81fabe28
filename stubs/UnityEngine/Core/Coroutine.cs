// Stand-in for Unity's coroutine types: YieldInstruction, WaitForSeconds (scaled time), WaitForEndOfFrame,
// Coroutine and AsyncOperation. A coroutine runs to its first yield at once, then resumes in the frame phase
// its yield names; a yielded IEnumerator runs nested, a yielded Coroutine is waited for.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {
    /// <summary>
    /// Each Coroutine keeps a stack of enumerators. Resume steps the top one, runs a yielded
    /// IEnumerator nested by pushing it, and pops finished ones. Any other yield goes to Wait,
    /// which records the frame, time, awaited coroutine or operation, and queues the coroutine on
    /// the engine's coroutine, end-of-frame or fixed-step list. Ready then tells whether it may
    /// resume.
    /// </summary>
    public class YieldInstruction {
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction {
    }

    public class AsyncOperation : YieldInstruction {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal bool done;
        internal bool waitEndOfFrame;
        internal bool waitFixedStep;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt;
        int resumeFrame;
        Coroutine waitingFor;
        AsyncOperation waitingOp;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            this.owner = owner;
            root = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Ready() {
            if (owner.destroyed) {
                done = true;
                return true;
            }
            if (waitingFor != null) {
                return waitingFor.done;
            }
            if (waitingOp != null) {
                return waitingOp.isDone;
            }
            return Time.frameCount > resumeFrame && Time.time + 1e-5f >= resumeAt;
        }

        internal void Resume() {
            waitingFor = null;
            waitingOp = null;
            waitEndOfFrame = false;
            waitFixedStep = false;
            running.Add(this);
            try {
                while (!done && !owner.destroyed) {
                    IEnumerator top = stack.Peek();
                    bool more;
                    try {
                        more = top.MoveNext();
                    } catch (System.Exception e) {
                        Engine.LogException(e);
                        done = true;
                        return;
                    }
                    if (done) {
                        return;
                    }
                    if (!more) {
                        stack.Pop();
                        if (stack.Count == 0) {
                            done = true;
                            return;
                        }
                        continue;
                    }
                    object yielded = top.Current;
                    if (yielded is IEnumerator nested) {
                        stack.Push(nested);
                        continue;
                    }
                    Wait(yielded);
                    return;
                }
                done = true;
            } finally {
                running.Remove(this);
            }
        }

        void Wait(object yielded) {
            resumeFrame = Time.frameCount;
            resumeAt = 0f;
            if (yielded is WaitForSeconds seconds) {
                resumeAt = Time.time + seconds.seconds;
            } else if (yielded is WaitForEndOfFrame) {
                waitEndOfFrame = true;
                resumeFrame = Time.frameCount - 1;
            } else if (yielded is WaitForFixedUpdate) {
                waitFixedStep = true;
                Engine.fixedStep.Add(this);
                return;
            } else if (yielded is Coroutine other) {
                waitingFor = other;
            } else if (yielded is AsyncOperation op) {
                waitingOp = op;
            }
            (waitEndOfFrame ? Engine.endOfFrame : Engine.coroutines).Add(this);
        }
    }
}
