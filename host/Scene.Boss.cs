// The start: what the boss fight holds in the scene: the main camera the boss taps go through (the
// camera the camera behaviours move), Scylla's body with the point tapped boulders fly back to, the
// target markers of the boss HUD (over the walkers the player taps) and the tap hints of the boss
// tutorial. Scylla's data (Scene.cs) sends one line of boulders a wave, always one down the centre
// lane; the boss cameras look back from ahead of the runner, so that boulder rolls toward the middle
// of the screen.
using UnityEngine;

public static partial class Scene
{
	private static void Boss()
	{
		CameraController cameraController = (CameraController)s_Placed[typeof(CameraController)];
		Camera main = Child(cameraController.transform, "Main Camera").AddComponent<Camera>();
		main.tag = "MainCamera";
		cameraController.mainCamera = main;
		cameraController.mainCameraTransform = main.transform;

		Scylla scylla = (Scylla)s_Placed[typeof(Scylla)];
		// Tapped boulders fly back to her: the hit point is on her body, which moves with the runner's lane.
		scylla.m_ScyllaSub = Child(scylla.transform, "m_ScyllaSub").transform;
		scylla.m_HitPosition = Child(scylla.m_ScyllaSub, "m_HitPosition").transform;
		scylla.m_HitPosition.localPosition = new Vector3(0f, 1.5f, 0f);
		scylla.m_TutorialUI = new Transform[3];
		for (int i = 0; i < 3; i++)
		{
			Child(UIRoot.Find("Boss"), "ManagedSprite Target" + (i + 1)).AddComponent<UISprite>();
			scylla.m_TutorialUI[i] = Child(UIRoot.Find("Tutorial_TapTarget"), "TapHint" + (i + 1)).transform;
		}
	}
}
