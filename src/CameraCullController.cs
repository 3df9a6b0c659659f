using UnityEngine;

/// <summary>
/// While overdraw is on, culling is done with a wider field of view, then the real one is put back
/// before rendering.
/// </summary>
class CameraCullController : SingletonMonoBehaviour<CameraCullController>
{
    [SerializeField]
    private bool        m_EnableOverdraw;

    /// <summary>
    /// Default 179 is close to the largest field of view, so almost nothing is culled until a
    /// behaviour sets its own value.
    /// </summary>
    public  float       preCullFOV = 179;

    private Camera      m_MainCamera;
    private float       _fovCache;
    private bool        m_RenderObjectCalledSanity = false;

    public bool EnableOverdraw
    {
        set
        { 
            m_EnableOverdraw = value; 
        }
    }

    public float PreCullFOV
    {
        set
        {
            preCullFOV = value;
        }
    }

    public void Start()
    {
        m_MainCamera = GetComponent<Camera>();
        m_RenderObjectCalledSanity = true;
    }

    public void OnWillRenderObject()
    {
        if (m_EnableOverdraw)
        {
            m_RenderObjectCalledSanity = true;

            // Restoring the cached field of view and resetting the matrices makes rendering use
            // the real projection after the widened cull.
            m_MainCamera.fieldOfView = _fovCache;
            m_MainCamera.ResetWorldToCameraMatrix();
            m_MainCamera.ResetProjectionMatrix();
        }
    }

    public void OnPreCull()
    {
        if (m_EnableOverdraw)
        {
            _fovCache = m_MainCamera.fieldOfView;
            m_MainCamera.fieldOfView = preCullFOV;
            m_RenderObjectCalledSanity = false;
        }
    }
}
