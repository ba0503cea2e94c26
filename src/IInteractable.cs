// Anything the player can interact with (see PlayerController.OnInteract)
public interface IInteractable
{
    void OnInteract();
}
