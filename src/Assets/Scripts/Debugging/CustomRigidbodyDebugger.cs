/*
 * Debug helper that waits one second after Start, then applies the serialized force once to the
 * SimplifiedVehicleRigidbody on the same object.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SimplifiedVehicleRigidbody))]
public class CustomRigidbodyDebugger : MonoBehaviour
{
    SimplifiedVehicleRigidbody rb;

    [SerializeField]
    Vector3 _initialForceToAdd = Vector3.zero;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(1f);
        rb = GetComponent<SimplifiedVehicleRigidbody>();
        rb.AddForce(_initialForceToAdd);
    }
}
