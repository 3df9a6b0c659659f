using UnityEngine;

/// <summary>
/// Times the current run: reset when a run starts, counting game time while running or in the
/// boss fight.
/// </summary>
public class StatsController : SingletonMonoBehaviour<StatsController>
{
	public float runTime { get; private set; }

	void Start()
	{
		SingletonMonoBehaviour<GameController>.Instance.OnRunWillStart += OnRunWillStart;
	}

	void OnRunWillStart(ResourceMan.Context lTheme)
	{
		runTime = 0f;
	}

	void Update()
	{
		GameController.State lState = SingletonMonoBehaviour<GameController>.Instance.state;
		if (lState == GameController.State.Endless || lState == GameController.State.Boss)
		{
			runTime += Time.deltaTime;
		}
	}
}
