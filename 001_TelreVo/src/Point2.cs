/*
 * Mutable serializable 2D points, one with int and one with float fields; the parameterless
 * constructors start at the origin.
 */
using System;

[Serializable]
public class Point2
{
    public int x;
    public int y;

    public Point2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public Point2()
    {
        x = y = 0;
    }
}

[Serializable]
public class Point2f
{
    public float x;
    public float y;

    public Point2f(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public Point2f()
    {
        x = y = 0f;
    }
}
