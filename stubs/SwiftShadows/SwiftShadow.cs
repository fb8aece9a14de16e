// Stand-in for Swift Shadows (LostPolygon.SwiftShadows) SwiftShadow: a blob shadow is a renderer
// concern; the scripts only find and destroy the component.
using UnityEngine;

namespace LostPolygon.SwiftShadows
{
    public class SwiftShadow : MonoBehaviour
    {
    }
}
