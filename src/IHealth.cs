using Unity.Netcode;

// Anything that has health and can be damaged
public interface IHealth
{
    NetworkVariable<float> health { get; set; }
    void TakeDamage(float damage, ulong originID, bool isPvp);
}
