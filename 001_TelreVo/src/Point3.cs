/*
 * Mutable serializable 3D points with int or float fields; the parameterless constructors set all
 * three coordinates to zero, which matches the field defaults.
 */
using System;

[Serializable]
public class Point3
{
    public int x;
    public int y;
    public int z;

    public Point3(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Point3()
    {
        x = y = z = 0;
    }
}

[Serializable]
public class Point3f
{
    public float x;
    public float y;
    public float z;

    public Point3f(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Point3f()
    {
        x = y = z = 0f;
    }
}
