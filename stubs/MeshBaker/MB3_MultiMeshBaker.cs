// Stand-in for Mesh Baker (DigitalOpus.MB.Core) MB3_MultiMeshBaker: combining meshes is a renderer
// concern, so adding, deleting and applying do nothing; the result material is held so its colour
// can be set and read.
using UnityEngine;

namespace DigitalOpus.MB.Core
{
    public class MB3_MultiMeshBaker : MonoBehaviour
    {
        public MB2_TextureBakeResults textureBakeResults;

        public bool AddDeleteGameObjects(GameObject[] gos, GameObject[] deleteGOs, bool disableRendererInSource)
        {
            return true;
        }

        public void Apply()
        {
        }
    }

    public class MB2_TextureBakeResults : ScriptableObject
    {
        public Material resultMaterial;
    }
}
