/*
 * Finds the colliders inside a box, sphere, capsule or cone, and draws matching gizmos. When
 * WelrenexNetworkManager.IsClient is set, it uses zero-length sweep casts instead of overlap
 * queries. Cast is the shape-independent entry point: it offsets and flattens the origin, then
 * dispatches on the PhysicsCastData Type to a per-shape method. ConeCast runs SphereCast and then
 * filters the result by angle, and FindNearestCollisionFreeCapsuleCast calls CapsuleCast
 * repeatedly to search outward. A layerMask of -1 means the mask argument is left out, so the
 * Physics call's default mask applies.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Serialization;

public static class PhysicsCastingUtil
{
    #region Public API

    /// <summary>
    /// The box is given as a footprint: size.x is the width and size.y is the depth along the
    /// rotated forward axis, with the height fixed at 1. A size of (2, 4) therefore gives half
    /// extents of (1, 0.5, 2).
    /// </summary>
    public static Collider[] BoxCast(Vector3 center, Quaternion rotation, Vector2 size, int layerMask = -1)
    {
        if (WelrenexNetworkManager.IsClient)
        {
            return ClientBoxCast(center, rotation, size, layerMask);
        }

        if (layerMask == -1)
        {
            return Physics.OverlapBox(center, new Vector3(size.x, 1, size.y) * 0.5f, rotation);
        }

        return Physics.OverlapBox(center, new Vector3(size.x, 1, size.y) * 0.5f, rotation, layerMask);
    }

    /// <summary>
    /// Emulates an overlap test with BoxCastAll over a distance of 0 and copies each hit's collider
    /// into an array; a null or empty result becomes an empty array.
    /// </summary>
    private static Collider[] ClientBoxCast(Vector3 center, Quaternion rotation, Vector2 size, int layerMask = -1)
    {
        RaycastHit[] hits;
        if (layerMask == -1)
        {
            hits = Physics.BoxCastAll(center, new Vector3(size.x, 1, size.y) * 0.5f, Vector3.forward, rotation, 0f);
        }
        else
        {
            hits = Physics.BoxCastAll(center, new Vector3(size.x, 1, size.y) * 0.5f, Vector3.forward, rotation, 0f, layerMask);
        }

        if (hits == null || hits.Length == 0)
        {
            return new Collider[0];
        }

        Collider[] hitColliders = new Collider[hits.Length];
        for (int i = 0; i < hits.Length; i++)
        {
            hitColliders[i] = hits[i].collider;
        }

        return hitColliders;
    }

    /// <summary>
    /// Uses the same zero-distance sweep pattern as ClientBoxCast, with SphereCastAll.
    /// </summary>
    private static Collider[] ClientSphereCast(Vector3 center, float radius, int layerMask = -1)
    {
        RaycastHit[] hits;
        if (layerMask == -1)
        {
            hits = Physics.SphereCastAll(center, radius, Vector3.forward, 0f);
        }
        else
        {
            hits = Physics.SphereCastAll(center, radius, Vector3.forward, 0f, layerMask);
        }

        if (hits == null || hits.Length == 0)
        {
            return new Collider[0];
        }

        Collider[] hitColliders = new Collider[hits.Length];
        for (int i = 0; i < hits.Length; i++)
        {
            hitColliders[i] = hits[i].collider;
        }

        return hitColliders;
    }

    /// <summary>
    /// point1 and point2 are the centres of the capsule's two end spheres.
    /// </summary>
    private static Collider[] ClientCapsuleCast(Vector3 point1, Vector3 point2, float radius, int layerMask = -1)
    {
        RaycastHit[] hits;
        if (layerMask == -1)
        {
            hits = Physics.CapsuleCastAll(point1, point2, radius, Vector3.forward, 0f);
        }
        else
        {
            hits = Physics.CapsuleCastAll(point1, point2, radius, Vector3.forward, 0f, layerMask);
        }

        if (hits == null || hits.Length == 0)
        {
            return new Collider[0];
        }

        Collider[] hitColliders = new Collider[hits.Length];
        for (int i = 0; i < hits.Length; i++)
        {
            hitColliders[i] = hits[i].collider;
        }

        return hitColliders;
    }

    public static Collider[] SphereCast(Vector3 center, float radius, int layerMask = -1)
    {
        if (WelrenexNetworkManager.IsClient)
        {
            return ClientSphereCast(center, radius, layerMask);
        }

        if (layerMask == -1)
        {
            return Physics.OverlapSphere(center, radius);
        }

        return Physics.OverlapSphere(center, radius, layerMask);
    }

    /// <summary>
    /// The capsule is vertical. Height 2 with radius 0.5 puts the end-sphere centres at center ± 1,
    /// so the shape reaches 1.5 above and below center.
    /// </summary>
    public static Collider[] CapsuleCast(Vector3 center, float height, float radius, int layerMask = -1)
    {
        Vector3 point1 = center + height / 2 * Vector3.down;
        Vector3 point2 = center + height / 2 * Vector3.up;

        if (WelrenexNetworkManager.IsClient)
        {
            return ClientCapsuleCast(point1, point2, radius, layerMask);
        }

        if (layerMask == -1)
        {
            return Physics.OverlapCapsule(point1, point2, radius);
        }

        return Physics.OverlapCapsule(point1, point2, radius, layerMask);
    }

    /// <summary>
    /// angle is the half-angle from forward, in degrees. A collider is kept when the cosine to its
    /// direction is at least cos(angle). With angle 45 the cutoff is about 0.707, so a collider
    /// straight ahead (cos 1) is kept and one at 90 degrees (cos 0) is dropped.
    /// </summary>
    public static Collider[] ConeCast(Vector3 origin, Quaternion rotation, float range, float angle, int layerMask = -1)
    {
        //Get all collider in range
        Collider[] inRangeColliders = SphereCast(origin, range, layerMask);

        // Returns null rather than an empty array when nothing is in range, so callers of ConeCast
        // and Cast see both forms.
        if (inRangeColliders == null || inRangeColliders.Length == 0)
        {
            return null;
        }

        float minimumCos = Mathf.Cos(angle * Mathf.Deg2Rad);
        Vector3 forward = rotation * Vector3.forward;

        List<Collider> colliders = new List<Collider>();
        for (int index = 0; index < inRangeColliders.Length; index++)
        {
            Collider inRangeCollider = inRangeColliders[index];
            // Uses the collider's transform position, including its height difference, so a
            // collider counts only by where its pivot lies.
            Vector3 direction = (inRangeCollider.transform.position - origin).normalized;
            float cos = Vector3.Dot(forward, direction);
            if (cos < minimumCos)
            {
                continue;
            }

            colliders.Add(inRangeCollider);
        }

        return colliders.ToArray();
    }

    /// <summary>
    /// Example: a CastDistanceFromOrigin of 1 with a Box of size (2, 4) moves the centre 1 unit and
    /// then 2 more units ahead, so the box spans from 1 to 5 units in front.
    /// </summary>
    public static Collider[] Cast(Vector3 origin, Quaternion rotation, PhysicsCastData physicsCastData, int layerMask = -1)
    {
        origin += rotation * Vector3.forward * physicsCastData.CastDistanceFromOrigin;
        origin.y = 0;
        switch (physicsCastData.Type)
        {
            case PhysicsCastType.Box:
                // Shifting by half the depth makes the box start at the offset point instead of
                // being centred on it.
                origin += rotation * Vector3.forward * physicsCastData.BoxSize.y * 0.5f;
                return BoxCast(origin, rotation, physicsCastData.BoxSize, layerMask);
            case PhysicsCastType.Cone:
                return ConeCast(origin, rotation, physicsCastData.ConeRange, physicsCastData.ConeAngle, layerMask);
            case PhysicsCastType.Sphere:
                return SphereCast(origin, physicsCastData.SphereRadius, layerMask);
            case PhysicsCastType.Capsule:
                return CapsuleCast(origin, physicsCastData.CapsuleHeight, physicsCastData.CapsuleRadius, layerMask);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #region Character Controller Alternative

    /// <summary>
    /// Eight offsets on the XZ plane, starting at left and going around. The diagonals have length
    /// √2, so diagonal candidates lie about 1.41 × round away.
    /// </summary>
    private static readonly Vector3[] DirectionMap = new[]
    {
        Vector3.left,
        Vector3.left + Vector3.forward,
        Vector3.forward,
        Vector3.right + Vector3.forward,
        Vector3.right,
        Vector3.right + Vector3.back,
        Vector3.back,
        Vector3.left + Vector3.back,
    };

    /// <summary>
    /// Searches ring by ring: round 1 tests the eight neighbours one step away, round 2 those two
    /// steps away, and so on up to maxRounds, returning the first free spot in DirectionMap order.
    /// If nothing is free, it logs a warning and returns origin, the same value it returns when
    /// origin was already free.
    /// </summary>
    public static Vector3 FindNearestCollisionFreeCapsuleCast(Vector3 origin, float height, float radius, int maxRounds, int layerMask)
    {
        if (CapsuleCast(origin, height, radius, layerMask).Length == 0)
        {
            return origin;
        }

        for (int round = 1; round <= maxRounds; round++)
        {
            for (int i = 0; i < DirectionMap.Length; i++)
            {
                Vector3 direction = DirectionMap[i];
                Vector3 position = origin + direction * round;
                Collider[] colliders = CapsuleCast(position, height, radius, layerMask);
                if (colliders.Length == 0)
                {
                    return position;
                }
            }
        }

        Debug.LogWarningFormat("FindNearestCollisionFreeCapsuleCast failed to find after {0} rounds.", maxRounds);
        return origin;
    }

    #endregion

    #endregion

    #region Gizmos

    /// <summary>
    /// Applies the same forward offsets as Cast so the gizmo appears where the query runs. For a
    /// Box it sets Gizmos.matrix to the box's pose and draws at the local zero point.
    /// </summary>
    public static void DrawGizmos(Vector3 origin, Quaternion rotation, PhysicsCastData physicsCastData, Color color)
    {
        origin += rotation * Vector3.forward * physicsCastData.CastDistanceFromOrigin;
        switch (physicsCastData.Type)
        {
            case PhysicsCastType.Box:
                origin += rotation * Vector3.forward * physicsCastData.BoxSize.y * 0.5f;
                Gizmos.matrix = Matrix4x4.TRS(origin, rotation, Vector3.one);
                DrawBoxGizmos(Vector3.zero, physicsCastData.BoxSize, color);
                break;
            case PhysicsCastType.Cone:
                DrawConeGizmos(origin, rotation, physicsCastData.ConeRange, physicsCastData.ConeAngle);
                break;
            case PhysicsCastType.Sphere:
                DrawSphereGizmos(origin, physicsCastData.SphereRadius, color);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Draws the two cone edges, rotated ±angle around world up, plus a translucent green sphere
    /// for the range.
    /// </summary>
    public static void DrawConeGizmos(Vector3 origin, Quaternion rotation, float range, float angle)
    {
        Vector3 forward = rotation * Vector3.forward;

        Quaternion rotation1 = Quaternion.AngleAxis(-angle, Vector3.up);
        Quaternion rotation2 = Quaternion.AngleAxis(angle, Vector3.up);
        Vector3 direction1 = rotation1 * forward;
        Vector3 direction2 = rotation2 * forward;

        Gizmos.DrawRay(origin, direction1 * range);
        Gizmos.DrawRay(origin, direction2 * range);
        DrawSphereGizmos(origin, range, new Color(0f, 1f, 0f, 0.5f));
    }

    public static void DrawBoxGizmos(Vector3 center, Vector2 size, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawCube(center, new Vector3(size.x, 1f, size.y));
    }

    public static void DrawSphereGizmos(Vector3 center, float radius, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawSphere(center, radius);
    }

    #endregion
}
