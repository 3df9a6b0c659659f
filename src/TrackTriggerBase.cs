using UnityEngine;
using ResourceMan;

/// <summary>
/// Base class to render into these event triggers.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class TrackTriggerBase : MonoBehaviour, ValidationUtility.IValidatable
{
    // Index of the "Triggers" layer
    private const int triggersLayer = 14;

    /// <summary>
    /// Every trigger must be on the Triggers layer, otherwise validation throws.
    /// </summary>
    public virtual void RunValidation()
    {
        if (gameObject.layer != triggersLayer)
        {
            throw new ValidationException("Expected layer to be Triggers for ThemeSelectTrigger:" + name, gameObject);
        }
    }
}
