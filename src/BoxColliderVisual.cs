/*
 * Draws the attached box collider's world bounds as a translucent cyan cube in the editor, looking
 * up the collider on first draw.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class BoxColliderVisual : MonoBehaviour {
    BoxCollider collider;

    protected void OnDrawGizmos() {
        if (collider == null) {
            collider = GetComponent<BoxCollider>();
        }

        Gizmos.color = Color.cyan / 2;
        Gizmos.DrawCube(collider.bounds.center, collider.bounds.size);
    }
}
