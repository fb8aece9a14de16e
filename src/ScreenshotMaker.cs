/*
 * MonoBehaviour with no fields or methods; it does nothing at runtime.
 */
using UnityEngine;

public class ScreenshotMaker : MonoBehaviour
{

}
