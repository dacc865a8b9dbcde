/*
 * Runs actions when an object reaches this path node: it can remove that character through its
 * AIBrain, raise an alert at the node through the AIAlertManager singleton, or end the boss time
 * limit through MissionManager. PathNodeReached runs every entry in reachedMessages, in list
 * order. Start first merges the single reachedMessage field into that list. AIBehaviourPresets
 * only holds a name string and an action string.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Pure info class for axiom debugging
/// </summary>
[System.Serializable]
public class AIBehaviourPresets
{
    public string behaviourName = string.Empty;
		
    public string aiActionString = string.Empty;
}





public class AIPathNode : MonoBehaviour
{
	
	public enum ReachedMessage
	{
		None,
		RemoveCharacter,
		AlertCharacter,
		BossEscapes
	}
	

	
	public ReachedMessage reachedMessage = ReachedMessage.None;
	
	public List<GameObject> messagers = new List<GameObject>();
	
	public List<ReachedMessage> reachedMessages = new List<ReachedMessage>();


	public void PathNodeReached(GameObject whoReachedMe)
	{
		var aiBrain = whoReachedMe.GetComponent<AIBrain>();
		
		// An empty or null messagers list lets any object trigger the node; otherwise only objects
		// in the list do, and anything else is ignored.
		if (messagers == null || messagers.Count == 0 || messagers.Contains(whoReachedMe))
		{
			foreach (var msg in reachedMessages)
			{
				
				switch (msg)
				{
					case ReachedMessage.RemoveCharacter:
						if (aiBrain != null)
						{
							aiBrain.HandleRemoval();
						}
						break;
					
					case ReachedMessage.AlertCharacter:
						// The alert has radius 1, a time of 0.0001 (the same value AlertTrigger
						// uses for a single frame) and level 100.
						MonoSingleton<AIAlertManager>.Instance.CreateNewAlerter("PathNodeAlert", this.transform.position, AIAlerter.AlertType.ALL, 1.0f, 0.0001f, 100);
						break;
					
					case ReachedMessage.BossEscapes:
						
						MissionManager.ForceBossTimeLimitUp();
						break;
				}
				
				
			}
		}
		else
		{

		}
	}




	void Start()
	{
		// Skipping None and values already in the list keeps one reached-message from running
		// twice per arrival.
		if (reachedMessage != ReachedMessage.None && !reachedMessages.Contains(reachedMessage))
		{
			reachedMessages.Add(reachedMessage);
		}
	}
	
	
}//EOC AIPathNode
