/*
 * On each enable, only on clients and only when the container has children, activates one randomly
 * picked child model and deactivates the others.
 */
using UnityEngine;

public class PavementProjectileVisual : MonoBehaviour
{
    [SerializeField] private Transform _modelContainer;
    
    private void OnEnable()
    {
        if (_modelContainer == null || _modelContainer.childCount == 0 || !WelrenexNetworkManager.IsClient)
        {
            return;
        }

        // Integer Random.Range excludes the upper bound, so every index is valid.
        int randomChildIndex = Random.Range(0, _modelContainer.childCount);

        for (int i = 0; i < _modelContainer.childCount; i++)
        {
            _modelContainer.GetChild(i).gameObject.SetActive(i == randomChildIndex);
        }
    }
}
