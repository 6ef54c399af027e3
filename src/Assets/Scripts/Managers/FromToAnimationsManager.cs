/*
 * Sends bursts of pooled objects flying from a fixed point to a target transform. Each emitted
 * object follows curves laid out in a frame whose z axis points at the target. A batch coroutine
 * on this manager emits one object per interval, then each object animates in its own coroutine
 * until it recycles itself. Pools are created lazily per prefab and cached.
 */
using Assets.Scripts.FX;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class FromToAnimationsManager : MonoBehaviour
    {
        private readonly Dictionary<UnityEngine.Object, ObjectPool<FromToAnimationObject>> _objectPools = new Dictionary<UnityEngine.Object, ObjectPool<FromToAnimationObject>>();

        /// <summary>
        /// Stops only the batch loops running on this manager; objects already in flight run their
        /// own coroutines and finish normally.
        /// </summary>
        public void StopAllEmissions()
        {
            StopAllCoroutines();
        }

        public void InstantiateFromToAnimatedObjects(FromToAnimationObject originObject, Vector3 from, Transform to, float countMultiplier, Action onCompleteAction = null)
        {
            // Random.Range on floats is scaled and then truncated. For example, with min 4 and max
            // 8, a roll of 6.3 times multiplier 1.5 gives 9.45, so 9 objects.
            StartCoroutine(GetAndEmitObjects(originObject, (Int32)(UnityEngine.Random.Range(originObject.EmissionCountMinMax.x, originObject.EmissionCountMinMax.y) * countMultiplier),
                originObject.EmissionInterval, from, to, originObject.FromToAnimationDuration, originObject.FromToAnimationDurationVariance, onCompleteAction));
        }

        private IEnumerator GetAndEmitObjects(FromToAnimationObject originObject, int objectCount, float emissionInterval, Vector3 from, Transform to, float baseDuration, float durationVariance, Action onCompleteAction = null)
        {
            // Rolled once per batch, so all objects in a burst share the same start scale.
            var randomStartScale = GetRandomValueByVariance(1f, originObject.StartScaleVariance);

            for (var objectIndex = 0; objectIndex < objectCount; objectIndex++)
            {
                FromToAnimationObject pooledObject = GetPooledObject(originObject);

                // Duration is rolled per object, and onCompleteAction is passed to each, so it
                // fires once per object rather than once per batch.
                Emit(pooledObject, from, to, GetRandomValueByVariance(baseDuration, durationVariance), randomStartScale, onCompleteAction);

                yield return new WaitForSeconds(emissionInterval);
            }
        }

        /// <summary>
        /// Uniform within base times (1 ± variance); for example, base 2 with variance 0.25 gives
        /// values from 1.5 to 2.5.
        /// </summary>
        private float GetRandomValueByVariance(float baseValue, float variance)
        {
            return baseValue * UnityEngine.Random.Range(1f - variance, 1f + variance);
        }

        private void Emit(FromToAnimationObject pooledObject, Vector3 from, Transform to, float duration, float randomStartScale, Action onCompleteAction)
        {
            pooledObject.StartCoroutine(AnimateObject(pooledObject, from, to, duration, randomStartScale, onCompleteAction));
        }

        private IEnumerator AnimateObject(FromToAnimationObject pooledObject, Vector3 from, Transform to, float duration, float randomStartScale, Action onCompleteAction)
        {
            float time = 0;
            Quaternion rotationSpeed = Quaternion.Euler(Vector3.Lerp(pooledObject.RotationSpeedMin, pooledObject.RotationSpeedMax, UnityEngine.Random.value));

            if (pooledObject.RandomizeStartRotation)
            {
                pooledObject.transform.rotation = UnityEngine.Random.rotation;
            }

            do
            {
                // Recomputed every frame from to.position, so the path follows a moving target.
                var FromToVectors = CalculateFromToVectors(from, to.position);

                var scale = randomStartScale * pooledObject.ScaleCurve.Evaluate(time);
                AnimationStep(pooledObject, from, FromToVectors[0], FromToVectors[1], FromToVectors[2], scale, rotationSpeed, time / duration);

                yield return new WaitForEndOfFrame();

                time += Time.deltaTime;
            }
            while (time < duration);

            {
                // Final step forces progress 1 so the object ends on its curves' end values even
                // if the last frame overshot the duration.
                var FromToVectors = CalculateFromToVectors(from, to.position);

                var scale = pooledObject.ScaleCurve.Evaluate(time);
                AnimationStep(pooledObject, from, FromToVectors[0], FromToVectors[1], FromToVectors[2], scale, rotationSpeed, 1);
            }

            onCompleteAction.SafeInvoke();

            // Waits one more frame before returning the object to its pool.
            yield return new WaitForEndOfFrame();

            pooledObject.Recycle();
        }



        /// <summary>
        /// Returns x, y, z axes, each as long as the distance between the points. Z points from
        /// start to target, x is world left made perpendicular to z, and y is their cross product.
        /// From (0,0,0) to (0,0,10) gives x (-10,0,0), y (0,10,0), z (0,0,10). When z is parallel
        /// to left, x and y come out zero.
        /// </summary>
        private Vector3[] CalculateFromToVectors(Vector3 from, Vector3 to)
        {
            var FromToVectors = new Vector3[3];

            FromToVectors[2] = FromToVector(from, to);

            FromToVectors[0] = Vector3.ProjectOnPlane(Vector3.left, FromToVectors[2]);
            FromToVectors[0] = FromToVectors[0].normalized * FromToVectors[2].magnitude;

            FromToVectors[1] = Vector3.Cross(FromToVectors[0], FromToVectors[2]);
            FromToVectors[1] = FromToVectors[1].normalized * FromToVectors[2].magnitude;

            return FromToVectors;
        }

        private void AnimationStep(FromToAnimationObject targetObject, Vector3 from,
            Vector3 fromToX, Vector3 fromToY, Vector3 fromToZ, float scale, Quaternion rotationSpeed, float progress)
        {
            // A Z curve value of 1 puts the object on the target; X and Y curve values give
            // sideways arcs relative to that line.
            targetObject.transform.position = from + (fromToX * targetObject.LocalXPositionCurve.Evaluate(progress)) +
                (fromToY * targetObject.LocalYPositionCurve.Evaluate(progress)) + (fromToZ * targetObject.LocalZPositionCurve.Evaluate(progress));

            targetObject.transform.localScale = Vector3Util.One * scale;

            // Eases toward one full step of rotationSpeed applied to the current rotation,
            // weighted by frame time, so the spin rate follows the frame rate.
            targetObject.transform.rotation = Quaternion.Lerp(targetObject.transform.rotation, rotationSpeed * targetObject.transform.rotation, Time.deltaTime);
        }

        /// <summary>
        /// Pools are keyed by the prefab, so different prefabs never share instances.
        /// </summary>
        private FromToAnimationObject GetPooledObject(FromToAnimationObject objectKey)
        {
            ObjectPool<FromToAnimationObject> objectPool;

            if (!_objectPools.TryGetValue(objectKey, out objectPool))
            {
                _objectPools.Add(objectKey, ObjectPool<FromToAnimationObject>.GetOrCreatePool(objectKey));

                _objectPools.TryGetValue(objectKey, out objectPool);
            }

            return objectPool.Get();
        }

        private Vector3 FromToVector(Vector3 from, Vector3 to)
        {
            return to - from;
        }
    }
}
