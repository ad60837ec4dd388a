/*
 * Adds an extension that views a Transform as its RectTransform.
 */
using UnityEngine;

namespace PeltaRen
{
    public static class TransformExtensions
    {
        public static RectTransform AsRectTransform(this Transform transform)
        {
            // Returns null instead of throwing when the node is a plain Transform.
            return transform as RectTransform;
        }
    }
}
