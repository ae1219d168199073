/*
 * Math helpers for integer snapping, clamping, sphere and circle-rectangle overlap tests, and
 * rotating a Vector2 in place.
 */
using UnityEngine;

namespace TelreVo.Math
{
    public static class Utils
    {
        public static int ClampToNearestInt(float original, int[] target)
        {
            int closestDistance = int.MaxValue;
            // The input is floored before comparing, so 7.8 acts as 7: with target {5, 10} the
            // distances are 2 and 3, and 5 is returned.
            int originalInt = Mathf.FloorToInt(original);
            int closest = originalInt;

            foreach (var i in target)
            {
                int distance = Mathf.Abs(i - originalInt);

                // Strict less-than keeps the earlier entry on a tie; an empty target returns the
                // floored input.
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = i;
                }
            }

            return closest;
        }

        public static int Clamp(int value, int min, int max)
        {
            return (value < min) ? min : (value > max) ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            return (value < min) ? min : (value > max) ? max : value;
        }

        public static bool PointInSphere(Vector3 centre, float radius, Vector3 point, out float outLen)
        {
            outLen = 0f;

            float pointDistanceSqr  = (point - centre).sqrMagnitude;
            float radiusSqr         = (radius * radius);

            // The boundary counts as inside, because only a squared distance greater than the
            // squared radius fails.
            if ((point - centre).sqrMagnitude > (radius * radius))
            {
                return false;
            }

            // Inside hits give zero or a negative value: centre at the origin, radius 2, point
            // (1,0,0) gives 1 - 4 = -3.
            outLen = pointDistanceSqr - radiusSqr;
            return true;
        }

        public static bool PointInSphere(Vector3 centre, float radius, Vector3 point)
        {
            // Do a normal check to approximate the pixel is roughly within the beam
            return (point - centre).sqrMagnitude <= (radius * radius);
        }

        public static bool CircleRectCollide(float circle_centre_x, float circle_centre_z, float circle_radius, float rect_x_0, float rect_x_1, float rect_z_0, float rect_z_1)
        {
            // Clamping the centre onto the rectangle gives its closest point; x_0 and z_0 are
            // expected to be the lower bounds.
            float closestX = Clamp(circle_centre_x, rect_x_0, rect_x_1);
            float closestZ = Clamp(circle_centre_z, rect_z_0, rect_z_1);
            float xDist = circle_centre_x - closestX;
            float zDist = circle_centre_z - closestZ;
            // Strict comparison means touching does not count: a circle at (5,0) with radius 2 and
            // a rectangle spanning x 0..3 gives distance 2, and 4 < 4 is false.
            return xDist * xDist + zDist * zDist < circle_radius * circle_radius;
        }

        public static void RotateY(this ref Vector2 v, float angle)
        {
            // The angle is in radians, and y plays the role of z; rotating (1,0) by π/2 gives
            // about (0,1).
            float sin = Mathf.Sin(angle);
            float cos = Mathf.Cos(angle);
            float tx = v.x;
            float tz = v.y;
            v.x = (cos * tx) - (sin * tz);
            v.y = (sin * tx) + (cos * tz);
        }
    }
}
