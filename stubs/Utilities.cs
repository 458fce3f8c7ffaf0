// Stand-ins for two helpers that the game calls: GameKit's Transform extensions and
// Unity.VisualScripting's ToCommaSeparatedString. Transforms here have no local space, so both
// spaces read the same.
using System.Collections;
using System.Linq;
using UnityEngine;

namespace GameKit.Dependencies.Utilities
{
    public static class TransformExtensions
    {
        public static Vector3 GetPosition(this Transform transform, bool localSpace) => transform.position;

        public static Quaternion GetRotation(this Transform transform, bool localSpace) => transform.rotation;
    }
}

namespace Unity.VisualScripting
{
    public static class LinqUtility
    {
        public static string ToCommaSeparatedString(this IEnumerable enumerable) => string.Join(", ", enumerable.Cast<object>());
    }
}
