/*
 * Moves a spawned projectile in a straight line each frame and applies damage to the first
 * collider on the target mask within that frame's step. Weapons call Initialize right after
 * Instantiate. Before that, speed and direction are zero, so the projectile stays in place until
 * its five-second lifetime ends.
 */
using UnityEngine;
using BrasaVia.Enemys;

namespace BrasaVia.Weapons
{
    public class Projectile : MonoBehaviour
    {
        [Header("Effekte")]
        [SerializeField] private GameObject impactEffectPrefab;
        [SerializeField] private TrailRenderer trail;

        private float _damage;
        private float _speed;
        private LayerMask _targetMask;
        private Vector3 _direction;
        private float _lifetime = 5f;

        public void Initialize(float damage, float speed, LayerMask targetMask, Vector3 direction)
        {
            _damage = damage;
            _speed = speed;
            _targetMask = targetMask;
            _direction = direction.normalized;
        }

        private void Update()
        {
            float moveDistance = _speed * Time.deltaTime;

            // The ray covers exactly this frame's travel distance and is cast before moving. This
            // stops fast projectiles from passing through thin colliders between frames. Only
            // layers in the target mask are tested.
            if (Physics.Raycast(transform.position, _direction, out RaycastHit hit, moveDistance, _targetMask))
            {
                OnHit(hit);
            }
            else
            {
                transform.position += _direction * moveDistance;

                _lifetime -= Time.deltaTime;
                if (_lifetime <= 0f)
                {
                    Destroy(gameObject);
                }
            }
        }

        private void OnHit(RaycastHit hit)
        {
            // Health takes priority. EnemyAI.TakeDamage is used only when no Health component is
            // found on the hit collider or its parents.
            Health health = hit.collider.GetComponentInParent<Health>();
            if (health != null)
            {
                health.TakeDamage(_damage);
            }
            else
            {
                EnemyAI enemy = hit.collider.GetComponentInParent<EnemyAI>();
                if (enemy != null)
                {
                    enemy.TakeDamage(_damage);
                }
            }

            if (impactEffectPrefab != null)
            {
                Instantiate(impactEffectPrefab, hit.point, Quaternion.LookRotation(hit.normal));
            }

            Destroy(gameObject);
        }
    }
}
