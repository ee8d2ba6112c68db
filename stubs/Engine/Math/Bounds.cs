// Stand-in: Unity-Bounds (achsenparalleler Quader) für den Headless-Betrieb.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size => extents * 2f;
        /// <summary>
        /// Private in this stub, whereas Unity's Bounds exposes min and max as public properties.
        /// </summary>
        private Vector3 min => center - extents;
        private Vector3 max => center + extents;

        public void Encapsulate(Bounds b)
        {
            Vector3 lo = Vector3.Min(min, b.min), hi = Vector3.Max(max, b.max);
            extents = (hi - lo) * 0.5f; center = lo + extents;
        }

        public override string ToString() => $"Center: {center}, Extents: {extents}";
    }
}
