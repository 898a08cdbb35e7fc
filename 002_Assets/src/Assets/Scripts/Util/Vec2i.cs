using UnityEngine;

public struct Vec2i
{
    public int x;
    public int y;

    public Vec2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public Vec2i Clamp(Vec2i min, Vec2i max)
    {
        return new Vec2i(Mathf.Clamp(x, min.x, max.x), Mathf.Clamp(y, min.y, max.y));
    }

    public static Vec2i operator +(Vec2i a, Vec2i b) { return new Vec2i(a.x + b.x, a.y + b.y); }
    public static Vec2i operator -(Vec2i a, Vec2i b) { return new Vec2i(a.x - b.x, a.y - b.y); }
    public static Vec2i operator *(Vec2i a, int s) { return new Vec2i(a.x * s, a.y * s); }
    public static Vec2i operator /(Vec2i a, int s) { return new Vec2i(a.x / s, a.y / s); }
    public static Vector2 operator *(Vec2i a, float s) { return new Vector2(a.x * s, a.y * s); }
    public static Vector2 operator *(Vec2i a, Vector2 s) { return new Vector2(a.x * s.x, a.y * s.y); }
    public static bool operator ==(Vec2i a, Vec2i b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Vec2i a, Vec2i b) { return !(a == b); }
    public static implicit operator Vector2(Vec2i v) { return new Vector2(v.x, v.y); }

    public override bool Equals(object obj) { return obj is Vec2i && this == (Vec2i)obj; }
    public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}
