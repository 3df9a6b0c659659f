using UnityEngine;

/// <summary>
/// What a collision with this obstacle means: the death cutscene it leads to and the name it is
/// logged under in death metrics.
/// </summary>
public class ColliderMeta : MonoBehaviour
{
	[System.Serializable]
	public class CutsceneInfo
	{
		public eCollisionCutsceneType type;
	}

	public CutsceneInfo cutsceneInfo = new CutsceneInfo();
	public string metricDeathName;
}
