/*
 * Declares a five-value state enum and holds no logic of its own.
 */
using System.Security.Permissions;
using UnityEngine;

namespace CielaSpike {
    public enum TaskState {

        Init,
        Running,
        Done,
        Cancelled,
        Error
    };
}
