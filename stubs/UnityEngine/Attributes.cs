// Plain stand-in for the engine's script attributes (markers only; Instantiate copies every
// field that is not [NonSerialized] anyway).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
