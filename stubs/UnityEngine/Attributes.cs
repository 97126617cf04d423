// Stand-in for Unity's SerializeField attribute (UnityEngine): marks the non-public fields that Instantiate copies;
// written for this mod's tests; not Unity's code.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class SerializeField : Attribute
    {
    }
}
