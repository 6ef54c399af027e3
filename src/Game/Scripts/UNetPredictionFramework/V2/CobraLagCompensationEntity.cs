/*
 * Records a server-side unit's position each time networked player data is sent and keeps about
 * 0.4 seconds of history. On request it moves the unit to an interpolated past position and
 * returns a token that restores it. Snapshots stay in ascending frame order, which the bracketing
 * search relies on.
 */
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Utils;
using UnityEngine;

[Beebyte.Obfuscator.NoNeedToSkipAttribute]
public class CobraLagCompensationEntity
{
    private class PlayerSnapshot
    {
        public readonly int Frame;
        public readonly Vector3  Position;

        public PlayerSnapshot(int frame, Vector3 position)
        {
            Frame    = frame;
            Position = position;
        }
    }

    /// <summary>
    /// History window in seconds, divided by the fixed timestep to get frames; for example, 0.4 /
    /// 0.02 gives 20 frames.
    /// </summary>
    private const float TimeToStoreSnapshots = 0.4f;

    private readonly Transform            _ownerTransform;
    private readonly CharacterController  _characterController;
    private readonly Collider             _collider;
    private readonly System.Collections.Generic.List<PlayerSnapshot> _snapshots = new System.Collections.Generic.List<PlayerSnapshot>();

    public CobraLagCompensationEntity(BaseUnit owner)
    {
        if (owner == null)
        {
            throw new System.Exception("CobraLagCompensationEntity can't receive a null owner");
        }

        // Snapshots are recorded only on the server, so an owner that is not the server is
        // rejected.
        if (owner.isServer == false)
        {
            throw new System.Exception("CobraLagCompensationEntity created for none server unit");
        }

        NetworkedPlayerStateManager.Instance.DataSent += OnNetworkedPlayersDataSent;
        // Stops recording once the owner dies, and checks first that the state manager still
        // exists.
        owner.Damageable.Died += (u) =>
        {
            if (NetworkedPlayerStateManager.Instance)
            {
                NetworkedPlayerStateManager.Instance.DataSent -= OnNetworkedPlayersDataSent;
            }
        };

        _ownerTransform     = owner.transform;
        _characterController = owner.MovementController.CharacterController;
        _collider           = owner.GetComponent<Collider>();
    }

    private void OnNetworkedPlayersDataSent(int frame)
    {
        // A snapshot older than the newest one would break the ordering, so it is logged and
        // dropped.
        if (_snapshots.Count > 0 && _snapshots[_snapshots.Count - 1].Frame > frame)
        {
            Debug.LogErrorFormat("CobraLagCompensationEntity received data snapshot in the past!\nLast frame we have is {0} and we received {1}.", _snapshots[_snapshots.Count - 1].Frame, frame);
            return;
        }

        _snapshots.Add(new PlayerSnapshot(frame, _ownerTransform.position));

        // With frame 100 and 20 frames of history the cutoff is 80. Snapshots at or before it are
        // removed from the front until a newer one is found.
        int currentServerFrame = (int)(frame - TimeToStoreSnapshots / Time.fixedDeltaTime);
        for (int i = 0; i < _snapshots.Count; ++i)
        {
            PlayerSnapshot snapshot = _snapshots[i];
            if (snapshot.Frame <= currentServerFrame)
            {
                _snapshots.RemoveAt(0);
                --i;
            }
            else
            {
                break;
            }
        }
    }

    public LagCompensationToken TryLagCompensateToClientTime(int frame, float lerpPercent)
    {
        // Needs at least two snapshots whose range covers the requested frame; otherwise the unit
        // is left where it is.
        if (_snapshots.Count < 2 ||
            _snapshots[0].Frame > frame ||
            _snapshots[_snapshots.Count - 1].Frame < frame)
        {
            return null;
        }

        int startingSnapshotIndex = -1;
        for (int i = 0; i < _snapshots.Count - 1; ++i)
        {
            PlayerSnapshot from = _snapshots[i];
            PlayerSnapshot to = _snapshots[i + 1];
            if (from.Frame <= frame && to.Frame >= frame)
            {
                startingSnapshotIndex = i;
                break;
            }
        }

        if (startingSnapshotIndex == -1)
        {
            return null;
        }

        // The frame only picks the bracketing pair, and lerpPercent alone sets where between those
        // two positions the unit lands. For example, frames 10 and 12 with 0.5 give their
        // midpoint.
        lerpPercent = Mathf.Clamp(lerpPercent, 0f, 1f);

        // The token holds the current position so the caller can undo the move.
        LagCompensationToken compensationToken = new LagCompensationToken(_ownerTransform, _ownerTransform.position);
        _ownerTransform.position = Vector3.LerpUnclamped(_snapshots[startingSnapshotIndex].Position, _snapshots[startingSnapshotIndex + 1].Position, lerpPercent);
        if (_characterController != null)
        {
            // Toggling the controller off and on makes physics pick up the new transform position.
            _characterController.enabled = false;
            _characterController.enabled = true;
        }
        else if (_collider != null)
        {
            // collider position set internally doesn't trigger collider updates
            // workaround is to disable and enable to reset physics states

            // note: triggered events aren't fired back when toggling

            _collider.enabled = false;
            _collider.enabled = true; 
        }

        return compensationToken;
    }
}
