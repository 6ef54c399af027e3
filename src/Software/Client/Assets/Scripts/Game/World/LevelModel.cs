/*
 * Holds a loading path set through SetModelLoadingPath and exposes it read-only as Path.
 */
using UnityEngine;

public class Model : MonoBehaviour
{
    private string _path;

    public string Path
    {
        get { return _path; }
    }

    public void SetModelLoadingPath(string path)
    {
        _path = path;
    }
}
