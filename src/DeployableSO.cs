using UnityEngine;

// Something the player can place in the world
public class DeployableSO : ScriptableObject
{
    public GameObject prefab;               // Needs a NetworkObject
}
