using UnityEngine;

// Global namespace, as its ~50 subclasses and their callers name it (many without any using).
// The one live instance of a manager component: it registers itself in Awake (or is found on first access to
// `instance`), runs InternalInit once, and runs InternalOnDestroy and frees the slot when it is destroyed.
// `instance` is null while no such component exists.
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T _instance;

    private bool _isInitialized;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = null;

                T found = FindObjectOfType<T>();
                if (found != null)
                {
                    found.Register();
                }
            }

            return _instance;
        }
    }

    protected virtual void Awake()
    {
        Register();
    }

    protected virtual void OnDestroy()
    {
        if (_isInitialized)
        {
            _isInitialized = false;
            InternalOnDestroy();
        }

        if (ReferenceEquals(_instance, this))
        {
            _instance = null;
        }
    }

    protected virtual void InternalInit()
    {
    }

    protected virtual void InternalOnDestroy()
    {
    }

    private void Register()
    {
        if (_instance != null && !ReferenceEquals(_instance, this))
        {
            return;
        }

        _instance = (T)this;

        if (_isInitialized)
        {
            return;
        }

        _isInitialized = true;
        InternalInit();
    }
}
