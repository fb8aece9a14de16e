using UnityEngine;
using System;

/// <summary>
/// Some functions comes from Unity API reference.
/// </summary>
public static class SyncedRandom
{
    /// <summary>
    /// Random with a set seed for syncronization. Similar to Unity's Random class
    /// </summary>
    private static System.Random random;

    public static Vector3 insideUnitSphere
    {
        get
        {
            Vector3 result = Vector3.zero;
            // Range runs first and creates the generator if no seed was set, so NextDouble below
            // never sees a null.
            float u = Range(-1f, 1f);
            float t = Range(0f, 1f);
            // u is the height and w the circle radius at that height: u = 0.6 gives w = 0.8, so
            // the direction has length 1.
            float w = Mathf.Sqrt(1f - u * u);
            float n = 2 * Mathf.PI * t;
            result.x = w * Mathf.Cos(n);
            result.y = w * Mathf.Sin(n);
            result.z = u;
            result *= (float)random.NextDouble();
            return result;
        }
    }

    /// <summary>
    /// Set the sernumber
    /// </summary>
    /// <param name="seed">Seed.</param>
    public static void SetSeed(int seed)
    {
        // The same seed gives the same sequence, so callers that seed alike draw the same values.
        random = new System.Random(seed);
    }

    /// <summary>
    /// Gets the float based on random numbers
    /// </summary>
    /// <param name="min">Minimum range</param>
    /// <param name="max">Max range</param>
    public static float Range(float min, float max)
    {
        if (random == null)
        {
            random = new System.Random();
        }
        // The result lies in [min, max), since NextDouble never returns 1.
        return (float)(min + (max - min) * random.NextDouble());
    }

    /// <summary>
    /// Gets the int based on random numbers
    /// </summary>
    /// <param name="min">Minimum range</param>
    /// <param name="max">Max range</param>
    public static int Range(int min, int max)
    {
        if (random == null)
        {
            random = new System.Random();
        }
        // max is exclusive, so Range(0, 3) gives 0, 1 or 2. A min greater than max throws.
        return random.Next(min, max);
    }
}
