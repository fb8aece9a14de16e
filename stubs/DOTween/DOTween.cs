// Stand-in for DOTween (DG.Tweening): the one tween the scripts start, Transform.DORotate in
// LocalAxisAdd mode with SetLoops, and Kill. A hidden runner turns the target a little each frame
// by Time.deltaTime until its loops are done or it is killed.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum RotateMode
    {
        LocalAxisAdd,
    }

    public class Tweener
    {
        private readonly Transform _target;
        private readonly Quaternion _start;
        private readonly Vector3 _by;
        private readonly float _duration;
        private int _loops = 1;
        private float _elapsed;

        internal Tweener(Transform target, Vector3 by, float duration)
        {
            _target = target;
            _start = target.localRotation;
            _by = by;
            _duration = duration;
        }

        internal bool Killed { get; set; }

        // -1 loops for ever.
        public Tweener SetLoops(int loops)
        {
            _loops = loops;
            return this;
        }

        // Returns false once finished or once the target is gone with its scene.
        internal bool Step(float deltaTime)
        {
            if (Killed || _target == null)
            {
                return false;
            }
            _elapsed += deltaTime;
            float done = _duration > 0f ? _elapsed / _duration : float.MaxValue;
            if (_loops >= 0 && done >= Mathf.Max(_loops, 1))
            {
                _target.localRotation = _start * Quaternion.Euler(_by);
                return false;
            }
            // Each loop restarts from the start rotation.
            _target.localRotation = _start * Quaternion.Euler(_by * (done - Mathf.Floor(done)));
            return true;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            var tween = new Tweener(target, endValue, duration);
            TweenRunner.Add(tween);
            return tween;
        }
    }

    public static class TweenExtensions
    {
        // A tween that never started is null; killing it does nothing.
        public static void Kill(this Tweener tween)
        {
            if (tween != null)
            {
                tween.Killed = true;
            }
        }
    }

    internal class TweenRunner : MonoBehaviour
    {
        private static TweenRunner _instance;
        private readonly List<Tweener> _tweens = new List<Tweener>();

        internal static void Add(Tweener tween)
        {
            if (_instance == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<TweenRunner>();
            }
            _instance._tweens.Add(tween);
        }

        private void Update()
        {
            _tweens.RemoveAll(t => !t.Step(Time.deltaTime));
        }
    }
}
