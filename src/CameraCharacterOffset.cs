/*
 * Only stores a serialized array of Vector3 offsets; it has no logic.
 */
using UnityEngine;

public class CameraCharacterOffset : MonoBehaviour
{
    public Vector3[] m_CharacterOffset;
}
