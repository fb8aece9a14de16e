// Stand-in for Unity's UnityEngine.Experimental.Director: the update mode Animator.SetTimeUpdateMode takes.
namespace UnityEngine.Experimental.Director
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
}
