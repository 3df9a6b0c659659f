/*
 * Places a theme tunnel entrance model for its tunnelId. On enable it asks the static handler for
 * a token and copies this object's position and rotation onto the model. On disable it returns the
 * token.
 */
using UnityEngine;
using System;


public class ThemeTunnelPlaceholder : MonoBehaviour
{
    [SerializeField] private int _tunnelId;
    public int tunnelId { get { return _tunnelId; } private set { _tunnelId = value; } }
    public Transform Transform;

    public static event Func<int, AssetToken> GetTunnelEntranceModelFunc;

    private AssetToken tunnelModel;

    void Awake()
    {
        // Caches the transform that OnEnable reads.
        Transform = transform;
    }

    public void OnEnable()
    {
        // get our theme tunnel asset
        if (GetTunnelEntranceModelFunc != null)
        {
            tunnelModel = GetTunnelEntranceModelFunc(tunnelId);
            tunnelModel.assetTransform.position = Transform.position;
            tunnelModel.assetTransform.rotation = Transform.rotation;
            tunnelModel.assetGameObject.SetActive(true);
        }
    }
    public void OnDisable()
    {
        if (tunnelModel != null)
        {
            tunnelModel.Return();
            // Clearing the token means a later disable does not return it a second time.
            tunnelModel = null;
        }
    }
}
