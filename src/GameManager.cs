using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

// Holds the match: its players, weapons, sounds and effects, and the UI
public class GameManager : NetworkBehaviour
{
    public static GameManager instance;

    [Header("References")]
    public UIManager uiManager;
    public SettingsManager settingsManager;
    public Transform[] respawnPoints;

    // A weapon's index in this list is how it crosses the network
    public List<WeaponScriptableObject> allWeapons;

    // Found by name
    public List<AudioClip> sounds;
    public List<GameObject> effects;

    // By client id, filled when a player spawns
    public Dictionary<int, PlayerController> players = new Dictionary<int, PlayerController>();
    public Dictionary<int, PlayerMatchInfo> playerMatchInfos = new Dictionary<int, PlayerMatchInfo>();

    private void Awake()
    {
        instance = this;
    }

    // Networked sounds are heard by every client, with one pitch
    public void PlaySound(string soundID, Vector3 position, bool networked = false, float pitchVariation = 0.1f)
    {
        if (networked)
        {
            PlaySoundServerRPC(soundID, position, pitchVariation);
            return;
        }

        GameObject soundObject = new GameObject(soundID);
        soundObject.transform.position = position;
        AudioSource source = soundObject.AddComponent<AudioSource>();
        source.clip = sounds.Find(s => s.name == soundID);
        source.pitch = 1f + Random.Range(-pitchVariation, pitchVariation);
        source.Play();
        Destroy(soundObject, 2f);
    }

    [ServerRpc(RequireOwnership = false)]
    private void PlaySoundServerRPC(string soundID, Vector3 position, float pitchVariation)
    {
        PlaySoundClientRPC(soundID, position, pitchVariation);
    }

    [ClientRpc]
    private void PlaySoundClientRPC(string soundID, Vector3 position, float pitchVariation)
    {
        PlaySound(soundID, position, false, pitchVariation);
    }

    // Played only on the target client
    [ClientRpc]
    public void SpawnSoundTargetedClientRPC(string soundID, Vector3 position, ulong targetClientID)
    {
        if (NetworkManager.Singleton.LocalClientId == targetClientID)
        {
            PlaySound(soundID, position, false, 0f);
        }
    }

    public void SpawnEffect(string effectID, Vector3 position, bool networked)
    {
        if (networked)
        {
            SpawnEffectServerRPC(effectID, position);
            return;
        }

        Destroy(Instantiate(effects.Find(e => e.name == effectID), position, Quaternion.identity), 2f);
    }

    [ServerRpc(RequireOwnership = false)]
    private void SpawnEffectServerRPC(string effectID, Vector3 position)
    {
        SpawnEffectClientRPC(effectID, position);
    }

    [ClientRpc]
    private void SpawnEffectClientRPC(string effectID, Vector3 position)
    {
        SpawnEffect(effectID, position, false);
    }

    // Invoked 3 s after the local player dies
    public void RespawnPlayer()
    {
        PlayerController player = players[(int)NetworkManager.Singleton.LocalClientId];
        player.RestoreHealthServerRPC(player.maxHealth);
    }

    public void DeployDeployable(DeployableSO deployable, Vector3 position)
    {
        Instantiate(deployable.prefab, position, Quaternion.identity).GetComponent<NetworkObject>().Spawn();
    }

    public void AddGold(int clientId, int amount)
    {
        playerMatchInfos[clientId].gold += amount;
    }

    public void IncrementScore(int clientId)
    {
        playerMatchInfos[clientId].score++;
    }
}
