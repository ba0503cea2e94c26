using Unity.Netcode;
using UnityEngine;

// A weapon lying in the world, taken with Interact
public class WeaponPickup : MonoBehaviour, IInteractable
{
    public WeaponScriptableObject weapon;

    public void OnInteract()
    {
        PlayerController player = GameManager.instance.players[(int)NetworkManager.Singleton.LocalClientId];

        // Only when the player has an empty slot
        if (player.ActiveWeaponCount() >= player.weapons.Count)
        {
            return;
        }

        int slot = player.weapons.IndexOf(null);
        player.weapons[slot] = weapon;
        player.ChangeWeapon(slot);
        Destroy(gameObject);
    }
}
