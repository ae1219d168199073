/*
 * Stateless static helpers for vectors, child lookup, float comparison, enum parsing, clamping,
 * arrays, circle tests, string truncation and grid rotation; none of them shares state with
 * another.
 */
using UnityEngine;
using System;

namespace TelreVo
{
    public class DrUtils
    {
        public static bool IsZero(Vector2 v)
        {
            // Exact comparison, so a component of 1e-9 counts as non-zero.
            return ((v.x == 0.0f) && (v.y == 0.0f)) ? true : false;
        }

        /// <summary>
        /// Checks direct children only, in index order, and returns the first match or null.
        /// </summary>
        public static GameObject FindChildWithTag(Transform parent, string tag)
        {
            int childCount = parent.childCount;

            for (int i = 0; i < childCount; ++i)
            {
                Transform childTransform = parent.GetChild(i);

                if (childTransform.tag == tag)
                    return childTransform.gameObject;
            }

            return null;
        }

        public static Vector3 Clone(Vector3 a)
        {
            return new Vector3(a.x, a.y, a.z);
        }

        public static Vector2 Clone(Vector2 a)
        {
            return new Vector2(a.x, a.y);
        }

        public static bool IsMathEq(float a, float b, float ep)
        {
            // Strictly less than ep, so a difference equal to ep does not count as equal. With the
            // default, 1.0 and 1.000005 match.
            return (System.Math.Abs(a - b) < ep);
        }

        public static bool IsMathEq(float a, float b)
        {
            return IsMathEq(a, b, 0.00001f);
        }

        /// <summary>
        /// Any exception, including one from a null or unknown name, yields default(T) and false.
        /// Enum.Parse is case-sensitive and also accepts numeric strings.
        /// </summary>
        public static bool GetEnum<T>(out T output, string str)
        {
            try
            {
                output = (T)Enum.Parse(typeof(T), str);
            }
            catch
            {
                output = default(T);
                return false;
            }
            return true;
        }

        public static int Clamp(int value, int min, int max)
        {
            // Checks min first, so when min exceeds max a low value returns min: Clamp(5, 10, 3)
            // is 10.
            return (value < min) ? min : (value > max) ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            return (value < min) ? min : (value > max) ? max : value;
        }

        public static void SetAll<T>(ref T[] arr, T value)
        {
            for (int i = 0; i < arr.Length; ++i)
            {
                // For a reference type, every slot ends up holding the same instance.
                arr[i] = value;
            }
        }

        /// <summary>
        /// Compares squared distances to avoid a square root, and the boundary counts as inside.
        /// Centre (0,0), radius 5 and point (3,4) give 25 &lt;= 25.
        /// </summary>
        public static bool PointInCircle(float centerX, float centerY, float radius, float pointX, float pointY)
        {
            float xd = centerX - pointX;
            float yd = centerY - pointY;
            xd *= xd;
            yd *= yd;

            float distance = xd + yd;
            float radiusSqr = radius * radius;

            return distance <= radiusSqr;
        }

        public static string StringTruncate(string str, int maxLength)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            // Null and empty strings come back as they are; a negative maxLength makes Substring
            // throw.
            return str.Substring(0, System.Math.Min(str.Length, maxLength));
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T tmp = a;
            a = b;
            b = tmp;
        }

        // r_ means the transformed rotation version
        public static void RotateGridXZ(int grid_x, int grid_z, int rotation, out int r_grid_x, out int r_grid_z)
        {
            r_grid_x = grid_x;
            r_grid_z = grid_z;

            if (rotation == 1)     //rotate 90 degree anticlockwise (look from up to down)
            {
                r_grid_x = grid_z;
                r_grid_z = -grid_x;
            }
            else if (rotation == 2)     //rotate 180 degree anticlockwise (look from up to down)
            {
                r_grid_x = -grid_x;
                r_grid_z = -grid_z;
            }
            else if (rotation == 3)     //rotate 270 degree anticlockwise (look from up to down)
            {
                r_grid_x = -grid_z;
                r_grid_z = grid_x;
            }
        }
    }
}
