/*
 * Restricts which client connections observe a networked object: an explicit list is either the
 * only viewers or the excluded ones, and pure-server mode hides the object from every client.
 * Setup or SetupPureServer must be called while the server is active, and both register this
 * checker with the sibling ObserverManager. Setup also forces an observer rebuild, so a new list
 * takes effect at once. CanObserverSeeMe answers for one connection, and
 * GetAllObserversWhoCanSeeMe returns the whole set from the same state.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(ObserverManager))]
public class NetworkConnectionDataControl : NetworkBehaviour, IObserverChecker
{
    /// <summary>
    /// Null until Setup keeps at least one non-null connection; null means no list is in force.
    /// </summary>
    List<NetworkConnection> _connections;
    bool                    _isExclude;
    bool                    _isPureServer;

    [Server]
    public void SetupPureServer()
    {
        if(!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void NetworkConnectionDataControl::SetupPureServer()' called on client");
            return;
        }

        _isPureServer = true;
        GetComponent<ObserverManager>().RegisterObserverChecker(this);
    }

    [Server]
    public void Setup(bool isExclude, params NetworkConnection[] networkConnections)
    {
        if(!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void NetworkConnectionDataControl::Setup(System.Boolean,UnityEngine.Networking.NetworkConnection[])' called on client");
            return;
        }

        if(networkConnections == null || networkConnections.Length == 0)
        {
            Debug.LogWarning("NetworkConnectionDataControl received null or 0 connections.");
            return;
        }
        
        _connections = new List<NetworkConnection>();
        foreach(NetworkConnection networkConnection in networkConnections)
        {
            if(networkConnection == null)
            {
                continue;
            }

            _connections.Add(networkConnection);
        }
        
        // Only nulls were passed, so the list is cleared and the method stops before changing mode
        // or registering.
        if(_connections.Count == 0)
        {
            _connections = null;
            return;
        }

        _isExclude    = isExclude;
        // Setup clears pure-server mode, so a later Setup replaces an earlier SetupPureServer.
        _isPureServer = false;
        
        GetComponent<ObserverManager>().RegisterObserverChecker(this);
        GetComponent<NetworkIdentity>().RebuildObservers(initialize:false);
    }

    public bool CanObserverSeeMe(NetworkConnection connection)
    {
        // With no list, no single connection is accepted here, yet GetAllObserversWhoCanSeeMe
        // returns every server connection in that same state.
        if(_connections == null || _isPureServer)
        {
            return false;
        }

        bool found = _connections.Contains(connection);
        // Include mode returns membership and exclude mode inverts it; for example, with list {A}
        // in exclude mode, B can see the object but A cannot.
        return !_isExclude ? found : !found;
    }

    public List<NetworkConnection> GetAllObserversWhoCanSeeMe()
    {
        if(_isPureServer)
        {
            return new List<NetworkConnection>();
        }

        if(_connections == null)
        {
            return NetworkServer.connections.Where(x => x != null).ToList();
        }

        // Include mode hands back the stored list itself; exclude mode builds a new list of every
        // non-null server connection not in it.
        return !_isExclude ? _connections : NetworkServer.connections.Where(x => x != null && !_connections.Contains(x)).ToList();
    }

    void UNetVersion()
    {}

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {}
}
