/*
 * Trigger data whose factory creates a new GameObject named "Respawn", set to layer 17 and tagged
 * "Respawn".
 */
using UnityEngine;

public class RespawnTriggerData : TriggerObjectData
{
	public RespawnTriggerData()
	{

	}


	public static RespawnTriggerData	CreateRespawnZone()
	{
		RespawnTriggerData								trigger		= new GameObject("Respawn").AddComponent<RespawnTriggerData>();
		trigger.layer																				= 17;
		trigger.tag																					= "Respawn";
		return trigger;
	}
}
