using System;
using UnityEngine;

public struct Vec3i
{
    public int x;
    public int y;
    public int z;

    public Vec3i(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vec3i zero { get { return new Vec3i(0, 0, 0); } }
    public static Vec3i one { get { return new Vec3i(1, 1, 1); } }

    public int this[int i]
    {
        get { return i == 0 ? x : i == 1 ? y : i == 2 ? z : throw new IndexOutOfRangeException(); }
        set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
    }

    public static Vec3i operator +(Vec3i a, Vec3i b) { return new Vec3i(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vec3i operator -(Vec3i a, Vec3i b) { return new Vec3i(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vec3i a, float s) { return new Vector3(a.x * s, a.y * s, a.z * s); }
    public static Vector3 operator /(Vec3i a, float s) { return new Vector3(a.x / s, a.y / s, a.z / s); }
    public static bool operator ==(Vec3i a, Vec3i b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
    public static bool operator !=(Vec3i a, Vec3i b) { return !(a == b); }

    public override bool Equals(object obj) { return obj is Vec3i && this == (Vec3i)obj; }
    public override int GetHashCode() { return x * 73856093 ^ y * 19349663 ^ z * 83492791; }
    public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
}
