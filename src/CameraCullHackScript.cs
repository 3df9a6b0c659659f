using UnityEngine;

/// <summary>
/// Passes its own render callback on to the cull controller in a parent, because that callback only
/// fires for objects that have a renderer.
/// </summary>
public class CameraCullHackScript : MonoBehaviour
{
    private CameraCullController parentController;

    void Awake()
    {
        this.parentController = this.gameObject.GetComponentInParent<CameraCullController>();
    }

    public void OnWillRenderObject()
    {
        this.parentController.OnWillRenderObject();
    }
}
