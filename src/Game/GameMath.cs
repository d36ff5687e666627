/*
 * The game's arithmetic helpers: random numbers, clamping and percentages.
 * Rand(min, max) is inclusive at both ends; Rate(chance, total) is true with odds chance/total;
 * Lookup walks a two-row table (bounds, values) and gives the value of the first bound that is
 * not below the key; Possibility picks an index with odds in proportion to the weights.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Logic
{
public static class GameMath
{
    static readonly Random _random = new Random();

    /// <summary>A random float in [0, 1).</summary>
    public static float Rand()
    {
        return (float)_random.NextDouble();
    }

    /// <summary>A random int from min to max, both included (the bounds may come in either order).</summary>
    public static int Rand(int min, int max)
    {
        if (min > max) { var t = min; min = max; max = t; }
        return _random.Next(min, max + 1);
    }

    public static float Rand(float min, float max)
    {
        return min + (max - min) * Rand();
    }

    /// <summary>True with odds chance / total.</summary>
    public static bool Rate(int chance, int total)
    {
        if (total <= 0) return false;
        return _random.Next(total) < chance;
    }

    /// <summary>True with odds rate (0..1).</summary>
    public static bool Percentage(float rate)
    {
        return Rand() < rate;
    }

    public static bool Percentage(double rate)
    {
        return Rand() < rate;
    }

    public static int Clamp(int value, int min, int max)
    {
        return value < min ? min : value > max ? max : value;
    }

    public static float Clamp(float value, float min, float max)
    {
        return value < min ? min : value > max ? max : value;
    }

    public static int Int(float value)
    {
        return (int)value;
    }

    public static int Int(double value)
    {
        return (int)value;
    }

    public static int Min(params int[] values)
    {
        return values.Min();
    }

    public static int Max(params int[] values)
    {
        return values.Max();
    }

    /// <summary>value raised (or lowered, if negative) by percent per cent.</summary>
    public static int UpdateByPercent(int value, int percent)
    {
        return (int)((long)value * (100 + percent) / 100);
    }

    public static float UpdateByPercent(float value, float percent)
    {
        return value * (100 + percent) / 100f;
    }

    /// <summary>
    /// The value of the first bound in table[0] that is not below key; past the last bound,
    /// the last value.
    /// </summary>
    public static int Lookup(int[][] table, int key)
    {
        var bounds = table[0];
        var values = table[1];
        for (int i = 0; i < bounds.Length; i++)
        {
            if (key <= bounds[i]) return values[i];
        }
        return values[values.Length - 1];
    }

    /// <summary>An index picked with odds in proportion to its weight (weights below 0 count as 0).</summary>
    public static int Possibility(params int[] weights)
    {
        int total = weights.Sum(w => Math.Max(0, w));
        if (total <= 0) return 0;
        int roll = _random.Next(total);
        for (int i = 0; i < weights.Length; i++)
        {
            int w = Math.Max(0, weights[i]);
            if (roll < w) return i;
            roll -= w;
        }
        return weights.Length - 1;
    }

    /// <summary>
    /// The worth of one property value: it grows with the square of the value, so a high
    /// property weighs far more than a middling one (100 scores 10000, 50 scores 2500).
    /// </summary>
    public static int ScoreProperty(int value)
    {
        return value * value;
    }

    /// <summary>One random item of the list, or the default when it is empty.</summary>
    public static T RandomItem<T>(this IEnumerable<T> items)
    {
        var list = items as IList<T> ?? items.ToList();
        if (list.Count == 0) return default(T);
        return list[_random.Next(list.Count)];
    }

    /// <summary>Up to count distinct random items of the list.</summary>
    public static T[] RandomItems<T>(IEnumerable<T> items, int count)
    {
        return items.OrderBy(i => _random.Next()).Take(count).ToArray();
    }
}
}
