// Stand-in for the ProCamera2D camera asset's core component: follows its targets' weighted centre after the frame's updates.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class CameraTarget
    {
        public Transform TargetTransform;
        public float TargetInfluenceH = 1f;
        public float TargetInfluenceV = 1f;
    }

    public class ProCamera2D : MonoBehaviour
    {
        private static ProCamera2D instance;

        // Set up by the host, as the inspector would.
        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        public static ProCamera2D Instance
        {
            get
            {
                if (instance == null)
                    instance = FindObjectOfType<ProCamera2D>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f)
        {
            var target = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = targetInfluenceH, TargetInfluenceV = targetInfluenceV };
            CameraTargets.Add(target);
            return target;
        }

        // Moves the camera to the point at once, keeping its depth.
        public void MoveCameraInstantlyToPosition(Vector3 cameraPos)
        {
            transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
        }

        public void CalculateScreenSize()
        {
        }

        public void Reset(bool centerOnTargets = true, bool resetSize = true, bool resetExtensions = true)
        {
            if (centerOnTargets)
                CenterOnTargets();
        }

        // Moves the camera at once to the targets' weighted centre; an axis with no influence stays put.
        public void CenterOnTargets()
        {
            float sumX = 0f, sumY = 0f, weightH = 0f, weightV = 0f;
            foreach (var target in CameraTargets)
            {
                if (target.TargetTransform == null)
                    continue;
                Vector3 p = target.TargetTransform.position;
                sumX += p.x * target.TargetInfluenceH;
                weightH += target.TargetInfluenceH;
                sumY += p.y * target.TargetInfluenceV;
                weightV += target.TargetInfluenceV;
            }
            Vector3 pos = transform.position;
            if (weightH > 0f)
                pos.x = sumX / weightH;
            if (weightV > 0f)
                pos.y = sumY / weightV;
            transform.position = pos;
        }

        private void LateUpdate()
        {
            CenterOnTargets();
        }
    }
}
