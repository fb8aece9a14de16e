/*
 * Inspector attribute that stores a digit count, six by default, for the field it marks.
 */
using UnityEngine;

public class RandomValue : PropertyAttribute
{
    private int _digits;

    public RandomValue(int digits = 6)
    {
        _digits = digits;
    }

    public int Digits { get { return _digits; } }

}
