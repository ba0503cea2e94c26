using UnityEngine;

// Sits on the third person model, beside its Animator
public class RagdollController : MonoBehaviour
{
    // Hand the body to physics
    public void ActivateRagdoll()
    {
        SetRagdoll(true);
    }

    // Give the body back to the animator
    public void DeactivateRagdoll()
    {
        SetRagdoll(false);
    }

    private void SetRagdoll(bool active)
    {
        GetComponent<Animator>().enabled = !active;
        foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>())
        {
            rb.isKinematic = !active;
        }
    }
}
