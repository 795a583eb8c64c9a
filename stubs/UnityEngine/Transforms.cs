// Stand-in for Unity's Transform and RectTransform (UnityEngine): the hierarchy, local and world
// position, rotation and scale, and the RectTransform's anchors, offsets and rect, computed on
// demand from the parent's rect (the screen for a root).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform pParent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => pParent;
            set => SetParent(value, true);
        }

        public Transform root => pParent == null ? this : pParent.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (pParent == newParent)
                return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            SceneManagement.Scene oldScene = gameObject.scene;

            if (pParent != null)
                pParent.children.Remove(this);
            else
                SceneManagement.SceneManager.release(gameObject);
            pParent = newParent;
            if (pParent != null)
                pParent.children.Add(this);
            else
                SceneManagement.SceneManager.adopt(gameObject, oldScene);

            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = pParent == null ? Vector3.one : pParent.lossyScale;
                localScale = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
            }

            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive)
                Engine.activate(gameObject);
            else if (wasActive && !nowActive)
                Engine.deactivate(gameObject);
        }

        static float div(float a, float b) => b == 0 ? a : a / b;

        /// <summary>
        /// A root object always reports 0 here, and SetSiblingIndex leaves a root in place. Unity
        /// keeps root objects in an order within their scene, and reports and changes that index.
        /// </summary>
        public int GetSiblingIndex() => pParent == null ? 0 : pParent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (pParent == null)
                return;
            pParent.children.Remove(this);
            pParent.children.Insert(Mathf.Clamp(index, 0, pParent.children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 position
        {
            get => pParent == null ? localPosition : pParent.TransformPoint(localPosition);
            set => localPosition = pParent == null ? value : pParent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => pParent == null ? localRotation : pParent.rotation * localRotation;
            set => localRotation = pParent == null ? value : inverse(pParent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => pParent == null ? localScale : Vector3.Scale(pParent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = inverse(rotation) * (p - position);
            return new Vector3(div(local.x, s.x), div(local.y, s.y), div(local.z, s.z));
        }

        static Quaternion inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>A child by name, or by a path of names ("Panel/Title").</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        Rect parentRect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0, 0, Screen.width, Screen.height);
            }
        }

        /// <summary>The point of the parent's rect that the anchors and the pivot name.</summary>
        Vector2 anchorReference
        {
            get
            {
                if (!(parent is RectTransform))
                    return Vector2.zero;
                Rect pr = parentRect;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - anchorReference;
            set
            {
                Vector2 p = value + anchorReference;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = parentRect;
                float w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += new Vector2(offset.x * (1 - pivot.x), offset.y * (1 - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += new Vector2(offset.x * pivot.x, offset.y * pivot.y);
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        /// <summary>The rect is computed when read, so there is nothing to bring up to date.</summary>
        public void ForceUpdateRectTransforms() { }
    }
}
