using System;
using System.Numerics;

// Element-wise helpers on the solvers' arrays. BinarySearch: index of key in sorted a[lo..hiIncl], or -1.
public static class ArrayExt
{
    public static int BinarySearch(int[] a, int lo, int hiIncl, int key)
    {
        int index = Array.BinarySearch(a, lo, hiIncl - lo + 1, key);
        return index < 0 ? -1 : index;
    }

    public static void Fill<T>(this T[] a, T value)
    {
        Array.Fill(a, value);
    }

    public static void CopyTo<T>(this T[] a, T[] b)
    {
        Array.Copy(a, b, a.Length);
    }

    public static T Sum<T>(this T[] a) where T : INumber<T>
    {
        T sum = T.Zero;
        foreach (T v in a) sum += v;
        return sum;
    }

    public static T Dot<T>(this T[] a, T[] b) where T : INumber<T>
    {
        T sum = T.Zero;
        for (int i = 0; i < a.Length; i++) sum += a[i] * b[i];
        return sum;
    }

    public static T Max<T>(this T[] a) where T : INumber<T>
    {
        T max = a[0];
        foreach (T v in a) max = T.Max(max, v);
        return max;
    }

    public static T MaxDelta<T>(this T[] a, T[] b) where T : INumber<T>
    {
        T max = T.Zero;
        for (int i = 0; i < a.Length; i++) max = T.Max(max, T.Abs(a[i] - b[i]));
        return max;
    }

    public static void DivideBy<T>(this T[] a, T[] b) where T : INumber<T>
    {
        for (int i = 0; i < a.Length; i++) a[i] /= b[i];
    }

    public static void MultiplyWith<T>(this T[] a, T[] b) where T : INumber<T>
    {
        for (int i = 0; i < a.Length; i++) a[i] *= b[i];
    }

    public static string ToStringPretty(this float[] a)
    {
        return "[" + string.Join(", ", a) + "]";
    }
}
