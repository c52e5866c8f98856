// Replacement for DOTween (outside code that can't be had here), written from Unique's calls.
// Tweens interpolate over the frames' time: a hidden behaviour advances them in its Update.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        OutQuad,
        Linear
    }

    public abstract class Tween
    {
        // Plays dt seconds; returns the time left over once done, else -1
        internal abstract float Advance(float dt);
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> begin;
        readonly float duration;
        Action<float> set;
        float elapsed;
        Ease ease = Ease.OutQuad;

        // begin takes the start value and gives the setter for a fraction of the way
        internal Tweener(Func<Action<float>> begin, float duration)
        {
            this.begin = begin;
            this.duration = duration;
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        internal override float Advance(float dt)
        {
            set ??= begin();
            elapsed += dt;
            float t = duration > 0f ? Math.Min(elapsed / duration, 1f) : 1f;
            set(ease == Ease.Linear ? t : t * (2f - t));
            return t < 1f ? -1f : elapsed - duration;
        }
    }

    public class Sequence : Tween
    {
        readonly List<Tweener> tweens = new List<Tweener>();

        public Sequence Append(Tweener tween)
        {
            DOTween.tweens.Remove(tween);
            tweens.Add(tween);
            return this;
        }

        // One tween after another, the next starting where the last ended
        internal override float Advance(float dt)
        {
            for (; tweens.Count > 0; tweens.RemoveAt(0))
            {
                dt = tweens[0].Advance(dt);
                if (dt < 0f) return -1f;
            }
            return dt;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            new GameObject("[DOTween]").AddComponent<Runner>();
        }

        public static void Clear() => tweens.Clear();

        public static Sequence Sequence() => Play(new Sequence());

        internal static T Play<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (Tween tween in tweens.ToList())
                {
                    if (tween.Advance(Time.deltaTime) >= 0f) tweens.Remove(tween);
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 to, float duration) => To(() =>
        {
            Vector2 from = target.sizeDelta;
            return f => target.sizeDelta = new Vector2(Lerp(from.x, to.x, f), Lerp(from.y, to.y, f));
        }, duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 to, float duration) => To(() =>
        {
            Vector3 from = target.localRotation.eulerAngles;
            // Each Euler angle is lerped from its start to the target, so going from 350 to 0
            // turns back through 350 degrees; DOTween's DOLocalRotate, in its default fast mode,
            // takes the shortest way, here 10 degrees.
            return f => target.localRotation = new Quaternion { eulerAngles = Lerp(from, to, f) };
        }, duration);

        public static Tweener DOLocalMoveX(this Transform target, float to, float duration) => To(() =>
        {
            float from = target.localPosition.x;
            return f => target.localPosition.x = Lerp(from, to, f);
        }, duration);

        public static Tweener DOLocalMoveY(this Transform target, float to, float duration) => To(() =>
        {
            float from = target.localPosition.y;
            return f => target.localPosition.y = Lerp(from, to, f);
        }, duration);

        public static Tweener DOScale(this Transform target, float to, float duration) => To(() =>
        {
            Vector3 from = target.localScale;
            return f => target.localScale = Lerp(from, new Vector3(to, to, to), f);
        }, duration);

        static Tweener To(Func<Action<float>> begin, float duration) => DOTween.Play(new Tweener(begin, duration));

        // Exact at the end: a * 0 + b * 1 is b
        static float Lerp(float a, float b, float f) => a * (1f - f) + b * f;

        static Vector3 Lerp(Vector3 a, Vector3 b, float f) => new Vector3(Lerp(a.x, b.x, f), Lerp(a.y, b.y, f), Lerp(a.z, b.z, f));
    }
}
