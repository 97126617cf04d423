/*
 * Swaps the boss's own head for a pumpkin. Awake finds the head and neck bones and parents one
 * pumpkin instance to the neck at the head's position. LateUpdate then shrinks the original head
 * bone to zero scale every frame. Because the pumpkin hangs off the neck rather than the head,
 * collapsing the head does not hide it.
 */
using UnityEngine;
using TheHeadlessWanderer.Visuals;

namespace TheHeadlessWanderer.Boss
{
    public class HeadlessWandererVisual : MonoBehaviour
    {
        private Transform _headBone;
        private Transform _neckBone;
        private GameObject _pumpkinHeadInstance;

        private void Awake()
        {
            // Each bone is tried by two name spellings and then by a full armature path; the neck
            // can finally fall back to the head's parent.
            _headBone = Utils.FindChild(transform, "Head") ?? Utils.FindChild(transform, "head");
            if (_headBone == null)
            {
                _headBone = Utils.FindChild(transform, "Visual/Armature/Hips/Spine/Spine1/Spine2/Neck/Head");
            }

            _neckBone = Utils.FindChild(transform, "Neck") ?? Utils.FindChild(transform, "neck");
            if (_neckBone == null)
            {
                _neckBone = Utils.FindChild(transform, "Visual/Armature/Hips/Spine/Spine1/Spine2/Neck");
            }

            if (_neckBone == null && _headBone != null && _headBone.parent != null)
            {
                _neckBone = _headBone.parent;
            }

            if (_neckBone != null && _pumpkinHeadInstance == null)
            {
                _pumpkinHeadInstance = PumpkinVisuals.CreatePumpkinVisualInstance(true, gameObject);
                _pumpkinHeadInstance.transform.SetParent(_neckBone, false);
                if (_headBone != null)
                {
                    _pumpkinHeadInstance.transform.position = _headBone.position;
                }
                else
                {
                    _pumpkinHeadInstance.transform.localPosition = new Vector3(0f, 0.2f, 0f);
                }
                _pumpkinHeadInstance.transform.localRotation = Quaternion.identity;
                _pumpkinHeadInstance.transform.localScale = Vector3.one;

                // Only the instance and its direct children get the boss's layer; deeper
                // descendants keep their own.
                int parentLayer = gameObject.layer;
                _pumpkinHeadInstance.layer = parentLayer;
                foreach (Transform child in _pumpkinHeadInstance.transform)
                {
                    child.gameObject.layer = parentLayer;
                }
            }
        }

        private void LateUpdate()
        {
            if (_headBone != null)
            {
                // This runs after animation each frame, so it overrides any scale the animator
                // writes to the head.
                _headBone.localScale = Vector3.zero;
            }
        }
    }
}
