using System.Collections.Generic;
using LitJson;

// The action stages of one location, read from its "ActionStages_<location>.JSON" data file (a list of ActionStageDefinition).
public class ActionStageLocation
{
	public string locationName;
	public List<ActionStageDefinition> actionStageDefinitions;
	public Dictionary<string, ActionStageDefinition> actionStageDefinitionMap = new Dictionary<string, ActionStageDefinition>();

	public ActionStageLocation(string location, string data)
	{
		locationName = location;
		actionStageDefinitions = JsonMapper.ToObject<List<ActionStageDefinition>>(data);

		foreach (ActionStageDefinition definition in actionStageDefinitions)
		{
			actionStageDefinitionMap[definition.uid] = definition;
		}
	}
}
