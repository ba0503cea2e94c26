using Unity.Netcode;
using UnityEngine;

// Flies on the server and damages the first thing it hits
public class Projectile : NetworkBehaviour
{
    private Vector3 direction;
    private float speed;
    private float damage;
    private ulong originID;
    private MF.TargetType targetType;

    public void Init(Vector3 direction, float speed, float damage, ulong originID, MF.TargetType targetType)
    {
        this.direction = direction.normalized;
        this.speed = speed;
        this.damage = damage;
        this.originID = originID;
        this.targetType = targetType;
    }

    private void Update()
    {
        if (!IsServer)
        {
            return;
        }

        // Check this frame's path before moving along it
        RaycastHit hit;
        float distance = speed * Time.deltaTime;
        if (!Physics.Raycast(transform.position, direction, out hit, distance))
        {
            transform.position += direction * distance;
            return;
        }

        IHealth target = hit.transform.root.GetComponent<IHealth>();
        bool isPlayer = target is PlayerController;
        if (target != null && (targetType == MF.TargetType.Both || (targetType == MF.TargetType.Players) == isPlayer))
        {
            target.TakeDamage(damage, originID, isPlayer);
        }
        Destroy(gameObject);
    }
}
