// Stand-in for the CielaSpike thread-ninja plug-in: a coroutine that runs on a background thread
// after yielding Ninja.JumpBack and in Unity's frame loop after yielding Ninja.JumpToUnity.
using System.Collections;
using System.Threading;
using UnityEngine;

namespace CielaSpike {
    public static class Ninja {
        public static readonly object JumpBack = new object();
        public static readonly object JumpToUnity = new object();
    }

    public class Task : IEnumerator {
        // Background parts run one at a time, as on a single worker thread.
        static readonly object worker = new object();
        readonly IEnumerator routine;
        bool onBackground = true;
        volatile bool backgroundDone;
        object current;

        public TaskState State { get; private set; }

        public Task(IEnumerator routine) {
            this.routine = routine;
            this.State = TaskState.Running;
            this.RunOnBackground();
        }

        public void Cancel() {
            if (this.State == TaskState.Running) {
                this.State = TaskState.Cancelled;
            }
        }

        public IEnumerator Wait() {
            while (this.State == TaskState.Running) {
                yield return null;
            }
        }

        public object Current { get { return this.current; } }

        // Called by the frame loop: waits for the background part, or runs the next Unity part.
        public bool MoveNext() {
            this.current = null;
            if (this.State != TaskState.Running) {
                return false;
            }
            if (this.onBackground) {
                if (this.backgroundDone) {
                    this.onBackground = false;
                }
                return this.State == TaskState.Running;
            }
            if (!this.Advance()) {
                return false;
            }
            if (this.routine.Current == Ninja.JumpBack) {
                this.RunOnBackground();
            } else if (this.routine.Current != Ninja.JumpToUnity) {
                this.current = this.routine.Current;
            }
            return true;
        }

        public void Reset() { }

        void RunOnBackground() {
            this.onBackground = true;
            this.backgroundDone = false;
            new Thread(() => {
                lock (worker) {
                    while (this.State == TaskState.Running && this.Advance() && this.routine.Current != Ninja.JumpToUnity) {
                    }
                }
                this.backgroundDone = true;
            }) { IsBackground = true }.Start();
        }

        // One step of the routine; false once it has ended, failed or been cancelled.
        bool Advance() {
            try {
                if (this.routine.MoveNext()) {
                    return this.State == TaskState.Running;
                }
                if (this.State == TaskState.Running) {
                    this.State = TaskState.Done;
                }
            } catch (System.Exception e) {
                this.State = TaskState.Error;
                Debug.LogError(e);
            }
            return false;
        }
    }

    public static class TaskExtension {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task) {
            task = new Task(routine);
            return behaviour.StartCoroutine(task);
        }
    }
}
