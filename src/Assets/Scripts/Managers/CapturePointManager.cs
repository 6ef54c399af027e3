/*
 * Tracks the capture points registered from the scene and keeps their positions sorted left to
 * right by x. Each point's Activated and Captured events are passed on as events that carry the
 * point's 1-based place in that order. Each handler detaches itself after it first fires, and a
 * capture also drops the point from CapturePoints and increments the captured count. Clear resets
 * the lists and counters when the round restarts or the client disconnects from the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class CapturePointManager : MonoSingleton<CapturePointManager>
    {
        public event Action<int> CapturePointActivated;
        public event Action<int, int> CapturePointCaptured;

        /// <summary>
        /// Holds the points not yet captured. A point leaves this list when it is captured, but its
        /// position stays in _capturePointsPositions, so the indices of the other points don't
        /// shift.
        /// </summary>
        public readonly List<CapturePoint> CapturePoints = new List<CapturePoint>();

        public int NumberOfCapturePoints { get; private set; }
        public int NumberOfCapturePointsCaptured { get; private set; }

        /// <summary>
        /// Holds the positions of every registered point, sorted by x. A point's index here plus
        /// one is the number sent with both events.
        /// </summary>
        private List<Vector3> _capturePointsPositions = new List<Vector3>();

        public void RegisterCapturePoint(CapturePoint capturePoint)
        {
            if (capturePoint == null)
            {
                return;
            }

            CapturePoints.Add(capturePoint);
            _capturePointsPositions.Add(capturePoint.transform.position);

            // The whole list is re-sorted after each add, so the order doesn't depend on
            // registration order. Points at x = 5, -3 and 10, registered in that order, end up as
            // -3, 5, 10, which gives the point at x = 5 the number 2.
            var sortedCapturePointsPositions = from capturePointPosition in _capturePointsPositions
                                               orderby capturePointPosition.x
                                               select capturePointPosition;

            _capturePointsPositions = sortedCapturePointsPositions.ToList();

            capturePoint.Captured += OnCapturePointCaptured;
            capturePoint.Activated += OnCapturePointActivated;

            NumberOfCapturePoints++;
        }

        private void OnCapturePointActivated(CapturePoint capturePoint)
        {
            // IndexOf matches by position, so two points at the same position both get the first
            // one's number. A position missing from the list gives 0.
            var capturePointIndex = _capturePointsPositions.IndexOf(capturePoint.transform.position) + 1;

            CapturePointActivated.SafeInvoke(capturePointIndex);

            capturePoint.Activated -= OnCapturePointActivated;
        }

        private void OnCapturePointCaptured(CapturePoint capturePoint)
        {
            var capturePointIndex = _capturePointsPositions.IndexOf(capturePoint.transform.position) + 1;

            CapturePointCaptured.SafeInvoke(capturePointIndex, capturePoint.AmountOfMonsterUnitsOnPointServer);

            CapturePoints.Remove(capturePoint);

            capturePoint.Captured -= OnCapturePointCaptured;

            NumberOfCapturePointsCaptured++;
        }

        protected override void InternalInit()
        {
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
            WelrenexNetworkManager.ClientDisconnectedFromServer += OnClientDisconnectedFromServer;
        }
        protected override void InternalOnDestroy()
        {
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
            WelrenexNetworkManager.ClientDisconnectedFromServer -= OnClientDisconnectedFromServer;
        }

        private void OnClientDisconnectedFromServer()
        {
            Clear();
        }
        private void OnGameStateChanged(GameStateType gameStateType)
        {
            if (gameStateType != GameStateType.RestartRound)
            {
                return;
            }

            Clear();
        }

        private void Clear()
        {
            CapturePoints.Clear();
            _capturePointsPositions.Clear();

            NumberOfCapturePoints = 0;
            NumberOfCapturePointsCaptured = 0;
        }
    }
}
