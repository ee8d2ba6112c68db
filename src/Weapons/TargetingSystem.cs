using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using BrasaVia.Core;
using BrasaVia.UI;
using BrasaVia.Utility;

namespace BrasaVia.Weapons
{
    /// <summary>
    /// Zentrale Lock-On-Logik.
    /// Tab → nächstes Targetable (nach Entfernung zum Spielerschiff sortiert), Escape → Ziel lösen.
    /// Jeder Zielwechsel wird an TargetLockUI weitergegeben (SetTarget / ClearTarget).
    /// Liefert WeaponSystem Entfernung, Winkel und vorausberechneten Zielpunkt.
    /// Solange der InputLock gesperrt ist, wird keine Eingabe gelesen.
    /// </summary>
    public class TargetingSystem : MonoBehaviour
    {
        public static TargetingSystem Instance { get; private set; }

        public Transform CurrentTarget => _currentTarget;
        public bool      HasTarget     => _currentTarget != null;

        private Transform _currentTarget;
        private Transform _player;

        // Zielgeschwindigkeit aus der Positionsänderung pro Frame (für Vorhalt)
        private Vector3 _lastTargetPosition;
        private Vector3 _targetVelocity;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private void Update()
        {
            // Ziel wurde zerstört → Anzeige leeren
            if (!ReferenceEquals(_currentTarget, null) && _currentTarget == null)
            {
                SetTarget(null);
            }

            if (HasTarget && Time.deltaTime > 0f)
            {
                _targetVelocity     = (_currentTarget.position - _lastTargetPosition) / Time.deltaTime;
                _lastTargetPosition = _currentTarget.position;
            }

            if (InputLock.Instance != null && InputLock.Instance.IsLocked) return;

            var keyboard = Keyboard.current;
            if (keyboard == null) return;

            if (keyboard.tabKey.wasPressedThisFrame)
            {
                CycleTarget();
            }
            else if (keyboard.escapeKey.wasPressedThisFrame && HasTarget)
            {
                SetTarget(null);
            }
        }

        /// <summary>
        /// Setzt das Ziel (null = Ziel lösen) und gibt es an TargetLockUI weiter.
        /// </summary>
        public void SetTarget(Transform target)
        {
            _currentTarget  = target;
            _targetVelocity = Vector3.zero;
            if (target != null) _lastTargetPosition = target.position;

            var lockUI = TargetLockUI.Instance;
            if (lockUI != null)
            {
                if (target != null) lockUI.SetTarget(target.gameObject);
                else                lockUI.ClearTarget();
            }

            Debug.Log($"[TargetingSystem] Ziel: {(target != null ? target.name : "keins")}");
        }

        /// <summary>
        /// Kampfziel = Feind (Tag "Enemy"). Nur darauf feuert das WeaponSystem automatisch.
        /// </summary>
        public bool IsCombatTarget()
        {
            return HasTarget && _currentTarget.CompareTag("Enemy");
        }

        /// <summary>
        /// Entfernung Spielerschiff → Ziel (ohne Schiff oder Ziel: unendlich).
        /// </summary>
        public float GetTargetDistance()
        {
            Transform player = GetPlayer();
            if (player == null || !HasTarget) return Mathf.Infinity;
            return Vector3.Distance(player.position, _currentTarget.position);
        }

        /// <summary>
        /// True, wenn das Ziel höchstens maxAngle Grad von der Flugrichtung des Schiffs abweicht.
        /// </summary>
        public bool IsTargetInAngle(float maxAngle)
        {
            Transform player = GetPlayer();
            if (player == null || !HasTarget) return false;
            return Vector3.Angle(player.forward, _currentTarget.position - player.position) <= maxAngle;
        }

        /// <summary>
        /// Vorhaltepunkt: wo das Ziel steht, wenn ein Projektil mit projectileSpeed von from aus ankommt.
        /// </summary>
        public Vector3 GetPredictedTargetPosition(Vector3 from, float projectileSpeed)
        {
            Vector3 targetPos = _currentTarget.position;
            float flightTime  = Vector3.Distance(from, targetPos) / projectileSpeed;
            return targetPos + _targetVelocity * flightTime;
        }

        /// <summary>
        /// Wählt das nächste Targetable in der nach Entfernung sortierten Liste.
        /// </summary>
        private void CycleTarget()
        {
            var candidates = new List<Targetable>(FindObjectsByType<Targetable>(FindObjectsSortMode.None));
            if (candidates.Count == 0) return;

            Transform player = GetPlayer();
            Vector3 origin = player != null ? player.position : transform.position;
            candidates.Sort((a, b) =>
                Vector3.Distance(origin, a.transform.position).CompareTo(Vector3.Distance(origin, b.transform.position)));

            int index = candidates.FindIndex(t => t.transform == _currentTarget);
            SetTarget(candidates[(index + 1) % candidates.Count].transform);
        }

        /// <summary>
        /// Spielerschiff (MouseSteering ist eindeutig für das Spielerschiff); wird neu gesucht, solange null.
        /// </summary>
        private Transform GetPlayer()
        {
            if (_player == null)
            {
                MouseSteering steering = FindFirstObjectByType<MouseSteering>();
                if (steering != null) _player = steering.transform;
            }
            return _player;
        }
    }
}
