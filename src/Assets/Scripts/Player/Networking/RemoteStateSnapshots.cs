/*
 * Holds one server message's unit states, keyed by unit net id, together with the server frame and
 * network timestamp they were sent at. LerpUnclamped blends two such snapshots into a new one. It
 * interpolates the frame and timestamp and truncates them to int. It blends units present in both
 * snapshots unit by unit and copies units present in only one unchanged.
 */
using Assets.Scripts.Units.Network.Remote;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RemoteStateSnapshot {
    public int Frame { get; private set; }
    public int NetworkTimestamp { get; private set; }

    public readonly Dictionary<uint, RemotePlayerStateSnapshot> Snapshots = new Dictionary<uint, RemotePlayerStateSnapshot>();

    public RemoteStateSnapshot(int frame, int networkTimestamp) {
        Frame = frame;
        NetworkTimestamp = networkTimestamp;
    }

    public static RemoteStateSnapshot LerpUnclamped(RemoteStateSnapshot from, RemoteStateSnapshot to, float value) {
        if(from == null || to == null) { return null; }

        // Keys of from come first, then the keys found only in to, so each unit appears once.
        IEnumerable<uint> keys = from.Snapshots.Keys.Concat(to.Snapshots.Keys.Where(key => !from.Snapshots.ContainsKey(key)));

        // Frames 10 and 13 at a value of 0.5 give 11.5, which truncates to 11; values above 1
        // extrapolate.
        RemoteStateSnapshot lerpedSnapshot = new RemoteStateSnapshot((int) Mathf.LerpUnclamped(from.Frame, to.Frame, value), (int) Mathf.LerpUnclamped(from.NetworkTimestamp, to.NetworkTimestamp, value));

        foreach(uint key in keys) {
            RemotePlayerStateSnapshot toSnapshot, fromSnapshot;
            from.Snapshots.TryGetValue(key, out fromSnapshot);
            to.Snapshots.TryGetValue(key, out toSnapshot);

            if(fromSnapshot != null && toSnapshot != null) {
                lerpedSnapshot.Snapshots.Add(key, RemotePlayerStateSnapshot.LerpUnclamped(fromSnapshot, toSnapshot, value));
            } else if(fromSnapshot != null) {
                lerpedSnapshot.Snapshots.Add(key, fromSnapshot);
            } else if(toSnapshot != null) {
                lerpedSnapshot.Snapshots.Add(key, toSnapshot);
            }
        }

        return lerpedSnapshot;
    }
}
