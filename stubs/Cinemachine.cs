// Stand-in for Unity.Cinemachine, written from the callers in src/: the live camera is the one with
// the highest Priority, and each frame the brain puts its own camera at the live camera's pose (a
// spline dolly, an orbit around a target, or the camera's own transform). Nothing is drawn.
using UnityEngine;
using UnityEngine.Splines;

namespace Unity.Cinemachine.TargetTracking
{
    public enum BindingMode { LockToTarget, LockToTargetWithWorldUp, WorldSpace }

    public struct TrackerSettings
    {
        public BindingMode BindingMode;
        public Vector3 PositionDamping;
        public Vector3 RotationDamping;
        public float QuaternionDamping;
    }
}

namespace Unity.Cinemachine
{
    public struct CinemachineBlendDefinition
    {
        public enum Styles { Cut, EaseInOut, Linear }
        public Styles Style;
        public float Time;

        public CinemachineBlendDefinition(Styles style, float time)
        {
            Style = style;
            Time = time;
        }
    }

    public struct LensSettings
    {
        public float FieldOfView, NearClipPlane, FarClipPlane;
        public static LensSettings Default => new LensSettings { FieldOfView = 40f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
    }

    public struct InputAxis
    {
        public float Value;
        public Vector2 Range;
        public bool Wrap;
    }

    public struct SplineSettings
    {
        public PathIndexUnit Units;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        public int Priority { get; set; }
        public LensSettings Lens { get; set; } = LensSettings.Default;
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
        public bool PreviousStateIsValid { get; set; } = true;

        /// <summary>Where this camera stands and looks this frame.</summary>
        internal void Pose(out Vector3 pos, out Quaternion rot)
        {
            var dolly = GetComponent<CinemachineSplineDolly>();
            var orbita = GetComponent<CinemachineOrbitalFollow>();
            if (dolly != null && dolly.Spline != null) pos = dolly.Posicion();
            else if (orbita != null && Follow != null) pos = orbita.Posicion(Follow);
            else
            {
                pos = transform.position;
                rot = transform.rotation;
                return;
            }
            // Aims straight at LookAt each frame with no damping or framing, unlike Cinemachine,
            // so the composer's and tracker's damping values have no effect.
            rot = LookAt != null ? Quaternion.LookRotation(LookAt.position - pos, Vector3.up) : transform.rotation;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        CinemachineCamera viva;
        float finDelEmpalme;

        public CinemachineBlendDefinition DefaultBlend { get; set; }
        public bool IsBlending => UnityEngine.Time.time < finDelEmpalme;

        internal void Actualizar()
        {
            CinemachineCamera mejor = null;
            foreach (var c in Escena.camaras)
                if (c.isActiveAndEnabled && (mejor == null || c.Priority > mejor.Priority)) mejor = c;
            if (mejor == null) return;
            if (mejor != viva)
            {
                if (viva != null && DefaultBlend.Style != CinemachineBlendDefinition.Styles.Cut)
                    finDelEmpalme = UnityEngine.Time.time + DefaultBlend.Time;
                viva = mejor;
            }
            // Unlike Cinemachine, the pose jumps at once to the new live camera; a blend only
            // keeps IsBlending true for DefaultBlend.Time seconds.
            mejor.Pose(out var pos, out var rot);
            transform.SetPositionAndRotation(pos, rot);
            var camara = GetComponent<Camera>();
            if (camara != null) camara.fieldOfView = mejor.Lens.FieldOfView;
        }
    }

    public class CinemachineSplineDolly : MonoBehaviour
    {
        public SplineContainer Spline { get; set; }
        public SplineSettings SplineSettings;
        public float CameraPosition { get; set; }
        public Vector3 SplineOffset { get; set; }

        internal Vector3 Posicion()
        {
            float t = SplineSettings.Units == PathIndexUnit.Distance ? Spline.TDeDistancia(CameraPosition) : Mathf.Repeat(CameraPosition, 1f);
            return (Vector3)Spline.EvaluatePosition(t) + SplineOffset;
        }
    }

    public class CinemachineRotationComposer : MonoBehaviour
    {
        public Vector2 Damping { get; set; }
    }

    public class CinemachineHardLookAt : MonoBehaviour { }

    public class CinemachineOrbitalFollow : MonoBehaviour
    {
        public enum OrbitStyles { Sphere, ThreeRing }
        public OrbitStyles OrbitStyle { get; set; }
        public TargetTracking.TrackerSettings TrackerSettings { get; set; }
        public InputAxis HorizontalAxis;
        public InputAxis VerticalAxis;
        public float Radius { get; set; } = 10f;

        internal Vector3 Posicion(Transform objetivo)
        {
            float yaw = HorizontalAxis.Value;
            if (TrackerSettings.BindingMode == TargetTracking.BindingMode.LockToTargetWithWorldUp) yaw += objetivo.eulerAngles.y;
            // Always a sphere of fixed Radius whatever OrbitStyle says, where Cinemachine's
            // ThreeRing style shapes the orbit from three rings.
            return objetivo.position + Quaternion.Euler(VerticalAxis.Value, yaw, 0f) * (Vector3.back * Radius);
        }
    }
}
