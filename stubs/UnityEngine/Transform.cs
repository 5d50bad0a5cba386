// Stand-in for the game engine, not the engine itself: the transform hierarchy (parent rotation
// and scale applied) and RectTransform as a property bag.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentT;
            set => SetParent(value);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : Mul(parentT.rotation, localRotation);
            set => localRotation = parentT == null ? value : Mul(Quaternion.Inverse(parentT.rotation), value);
        }

        public Vector3 eulerAngles
        {
            get => ToEuler(rotation);
            set => rotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        /// <summary>Setting it turns the object in the XY plane so that its red axis points along the value.</summary>
        public Vector3 right
        {
            get => RotateVector(rotation, new Vector3(1f, 0f, 0f));
            set => rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg);
        }

        /// <summary>
        /// Scales are multiplied axis by axis. Unity folds in the parent's rotation, so for a child
        /// turned 90° about Z under a parent scaled (2, 1, 1), Unity gives (1, 2, 1) while this
        /// stub gives (2, 1, 1). Positions still agree, since TransformPoint rotates before scaling
        /// up the chain.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                if (parentT == null)
                    return s;
                Vector3 p = parentT.lossyScale;
                return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 s = localScale;
            Vector3 v = RotateVector(localRotation, new Vector3(point.x * s.x, point.y * s.y, point.z * s.z)) + localPosition;
            return parentT == null ? v : parentT.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentT != null)
                point = parentT.InverseTransformPoint(point);
            Vector3 v = RotateVector(Quaternion.Inverse(localRotation), point - localPosition);
            Vector3 s = localScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (newParent == parentT)
                return;
            bool wasActive = go.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parentT?.children.Remove(this);
            parentT = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 p = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(worldScale.x, p.x), Div(worldScale.y, p.y), Div(worldScale.z, p.z));
            }

            if (go.activeInHierarchy != wasActive)
                Engine.ActiveChanged(go, !wasActive);
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        internal static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        internal static Vector3 RotateVector(Quaternion q, Vector3 v)
        {
            // v + 2w(q x v) + 2 q x (q x v)
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        /// <summary>Euler angles in degrees, 0..360, in the order Euler builds them (Z, then X, then Y).</summary>
        private static Vector3 ToEuler(Quaternion q)
        {
            float x = Mathf.Asin(Mathf.Clamp(2f * (q.w * q.x - q.y * q.z), -1f, 1f));
            float y = Mathf.Atan2(2f * (q.w * q.y + q.x * q.z), 1f - 2f * (q.x * q.x + q.y * q.y));
            float z = Mathf.Atan2(2f * (q.w * q.z + q.x * q.y), 1f - 2f * (q.x * q.x + q.z * q.z));
            return new Vector3(Degrees(x), Degrees(y), Degrees(z));
        }

        private static float Degrees(float radians)
        {
            float d = radians * Mathf.Rad2Deg % 360f;
            return d < 0f ? d + 360f : d;
        }
    }

    /// <summary>Layout is not computed: the rectangle values are kept as set.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }
}
