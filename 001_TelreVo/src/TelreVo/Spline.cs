using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// Moves along the curve through a few points (start, apex, end) a step at a time, as the
    /// projectile and push-back behaviours call it.
    /// </summary>
    public static class Spline
    {
        private const int LengthSteps = 16;

        /// <summary>
        /// Advances pathPosition (0 at the first point, 1 at the last) by speed * deltaTime of the
        /// path length and returns the point reached. The curve passes through every point, the
        /// inner ones at even steps of the progress. Unless constantSpeed, the progress is eased by
        /// easeType; doReverse runs from the last point back to the first. Only the position is
        /// returned: the caller turns its object, so turnSpeed, isFollowingNormal and toUseOnlyZ
        /// change nothing here, and position is the caller's current one.
        /// </summary>
        public static Vector3 MoveOnPath(Vector3[] points, Vector3 position, float deltaTime, ref float pathPosition, float speed,
            float turnSpeed = 0f, EasingType easeType = EasingType.Linear, bool isFollowingNormal = false, bool toUseOnlyZ = false,
            bool constantSpeed = false, bool doReverse = false)
        {
            float length = Length(points);
            pathPosition = (length > 0f) ? Mathf.Clamp01(pathPosition + speed * deltaTime / length) : 1f;

            float t = constantSpeed ? pathPosition : Ease(easeType, pathPosition);
            return PointAt(points, doReverse ? 1f - t : t);
        }

        private static float Ease(EasingType easeType, float t)
        {
            switch (easeType)
            {
                case EasingType.EaseIn:
                    return t * t;
                case EasingType.EaseInOut:
                    return t * t * (3f - 2f * t);
                default:
                    return t;
            }
        }

        private static float Length(Vector3[] points)
        {
            float length = 0f;
            Vector3 last = PointAt(points, 0f);
            for (int i = 1; i <= LengthSteps; ++i)
            {
                Vector3 next = PointAt(points, (float)i / LengthSteps);
                length += (next - last).magnitude;
                last = next;
            }
            return length;
        }

        /// <summary>
        /// Catmull-Rom through the points, with the end points repeated; t in [0, 1] over the whole
        /// path. For example, with three points t = 0.5 is the middle point.
        /// </summary>
        private static Vector3 PointAt(Vector3[] points, float t)
        {
            int last = points.Length - 1;
            if (last <= 0)
            {
                return points[0];
            }

            float scaled = Mathf.Clamp01(t) * last;
            int i = Mathf.Min((int)scaled, last - 1);
            float u = scaled - i;

            Vector3 p0 = points[(i > 0) ? i - 1 : 0];
            Vector3 p1 = points[i];
            Vector3 p2 = points[i + 1];
            Vector3 p3 = points[(i + 2 <= last) ? i + 2 : last];

            return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
                + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
        }
    }
}
