// Stand-in for Bit Bender Games Mobile Touch Camera: touch camera controls the scripts only switch on
// and off (enabled) or look for by type, so these components hold nothing more.
using UnityEngine;

namespace BitBenderGames
{
    public class TouchInputController : MonoBehaviour
    {
    }

    public class MobileTouchCamera : MonoBehaviour
    {
    }

    public class MobileTouchPickable : MonoBehaviour
    {
    }
}
