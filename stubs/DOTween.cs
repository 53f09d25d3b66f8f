// Stand-in for DOTween (DG.Tweening): DOMove moves the transform to the target over that many seconds
// of the host's frame clock.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static void DOMove(this Transform target, Vector3 endValue, float duration) => Host.StartTween(target, endValue, duration);
    }
}
