// Stand-in for the Internet Reachability Verifier asset (global namespace; the asset is not rebuilt): one
// instance (the scene's, else made on first use) that checks whether this machine has a network connection up
// (on start, every few seconds and when asked) and counts how long it has been without one.
using System.Net.NetworkInformation;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status { Offline, PendingVerification, NetVerified }

    const float RecheckSeconds = 5f;
    static InternetReachabilityVerifier s_instance;

    float m_offlineSince = -1f;
    float m_nextCheck;

    public static InternetReachabilityVerifier Instance
    {
        get
        {
            if (s_instance == null)
            {
                var go = new GameObject(nameof(InternetReachabilityVerifier));
                DontDestroyOnLoad(go);
                go.AddComponent<InternetReachabilityVerifier>();
            }
            return s_instance;
        }
    }

    public Status status { get; private set; } = Status.PendingVerification;

    void Awake()
    {
        if (s_instance == null) s_instance = this;
        Verify();
    }

    void Update()
    {
        if (Time.realtimeSinceStartup >= m_nextCheck) Verify();
    }

    public void forceReverification() => Verify();

    public float getTimeWithoutInternetConnection() =>
        status == Status.NetVerified || m_offlineSince < 0f ? 0f : Time.realtimeSinceStartup - m_offlineSince;

    void Verify()
    {
        float now = Time.realtimeSinceStartup;
        m_nextCheck = now + RecheckSeconds;
        if (NetworkInterface.GetIsNetworkAvailable())
        {
            status = Status.NetVerified;
            m_offlineSince = -1f;
        }
        else
        {
            if (m_offlineSince < 0f) m_offlineSince = now;
            status = Status.Offline;
        }
    }
}
