/*
 * Tracks campaign progress, where each mission and each of its nodes carries Unlocked and Finished
 * flags. These flags are restored from stored preferences on Awake and written back on quit, or as
 * soon as a node end action changes them. Static fields hold the manager and the current mission
 * and node, so static code reaches instance data through Manager, which is assigned in Main.
 */
using UnityEngine;

[System.Serializable]
public class Campaign : MonoBehaviour
{
	[System.NonSerialized]
	public static Campaign Manager;
	public CampaignEntry[] Missions;
	
	[System.NonSerialized]
	public static CampaignEntry CurrentMission;
	[System.NonSerialized]
	public static CampaignNode CurrentNode;
	[System.NonSerialized]
	public static int CurrentMissionIndex;
	[System.NonSerialized]
	public static int CurrentNodeIndex;
	/// <summary>
	/// Raised when an EndMission action runs; nothing in this class lowers it again.
	/// </summary>
	[System.NonSerialized]
	public static bool DisplayAd;
	
	public virtual void Awake()
	{
		// Keeps this object across scene loads, so the mission flags loaded next stay in memory
		// while levels change.
		DontDestroyOnLoad(this);
		LoadMissionStates();
	}
	
	public virtual void OnDisable()
	{
	}
	
	public virtual void OnApplicationQuit()
	{
		// Saving has to come before the Array.Clear below, which resets every Missions entry to
		// its default.
		Manager.SaveMissionStates();
		Manager = null;
		System.Array.Clear(Missions, 0, Missions.Length);
	}
    
    public virtual void Start()
    {
    }
	
	public virtual void Update()
	{	
	}
    
    /// <summary>
    /// Runs the end actions of a node addressed by mission and node index. Unlike the overload
    /// without arguments, it saves nothing and ignores EndMission. Parameter is read as an enum
    /// value, a level number or a node index, depending on the action.
    /// </summary>
    public static void ProcessActions(int iCampaign, int iNode)
    {
        NodeEndAction[] endActions = Manager.Missions[iCampaign].Nodes[iNode].nodeEndActions;
        for(int i = 0; i < endActions.Length; i++)
        {
            NodeEndActions thisAction = endActions[i].Action;

            // For UnlockNext, the node index applies to the mission after iCampaign.
            if(thisAction == NodeEndActions.MapState)
                Game.MapState = (MapStates)endActions[i].Parameter;
            else if(thisAction == NodeEndActions.DialogueState)
                Game.DialogueState = (DialogueStates)endActions[i].Parameter;
            else if(thisAction == NodeEndActions.Level)
                Game.Manager.LoadLevel(endActions[i].Parameter);
            else if(thisAction == NodeEndActions.UnlockNode)
                Manager.Missions[iCampaign].Nodes[endActions[i].Parameter].Unlocked = true;
            else if(thisAction == NodeEndActions.UnlockNext)
                Manager.Missions[iCampaign + 1].Nodes[endActions[i].Parameter].Unlocked = true;
        }
    }

    /// <summary>
    /// Same dispatch, but on CurrentNode and CurrentMission, and each flag change is saved at once
    /// rather than at quit.
    /// </summary>
    public static void ProcessActions()
    {
        NodeEndAction[] endActions = CurrentNode.nodeEndActions;
        for(int i = 0; i < endActions.Length; i++)
        {
            NodeEndActions thisAction = endActions[i].Action;
            
            if(thisAction == NodeEndActions.MapState)
                Game.MapState = (MapStates)endActions[i].Parameter;
            else if(thisAction == NodeEndActions.DialogueState)
                Game.DialogueState = (DialogueStates)endActions[i].Parameter;
            else if(thisAction == NodeEndActions.Level)
            {                
                Game.Manager.LoadLevel(endActions[i].Parameter);
            }
            else if(thisAction == NodeEndActions.UnlockNode)
			{
                CurrentMission.Nodes[endActions[i].Parameter].Unlocked = true;
                Manager.SaveMissionStates();
			}
            else if(thisAction == NodeEndActions.UnlockNext)
			{
                Manager.Missions[CurrentMissionIndex + 1].Nodes[endActions[i].Parameter].Unlocked = true;
                Manager.SaveMissionStates();
			}
            else if(thisAction == NodeEndActions.EndMission)
            {
				// Parameter names the finished mission by index. MissionsCompleted rises by one
				// for each EndMission action, for example from 3 to 4.
				Manager.Missions[endActions[i].Parameter].Finished = true;
                Manager.SaveMissionStates();
                Debug.Log("FINISHED MISSION");
				DisplayAd = true;
                PlayerPrefs.SetInt("MissionsCompleted", PlayerPrefs.GetInt("MissionsCompleted", 0) + 1);
				Game.RequestRating(false);
            }
        }
    }
	
	/// <summary>
	/// Stores node flags as float arrays holding 1 or 0, under keys built from the mission index,
	/// for example Mission2NodesFinished.
	/// </summary>
	public virtual void SaveMissionStates()
	{
		for(int i = 0; i < Missions.Length; i++)
		{	
			ArrayPrefs.SetBool("Mission" + i + "Unlocked", Missions[i].Unlocked);
			ArrayPrefs.SetBool("Mission" + i + "Finished", Missions[i].Finished);

			float[] Values = new float[Missions[i].Nodes.Length];

			for(int n = 0; n < Missions[i].Nodes.Length; n++)
				Values[n] = Missions[i].Nodes[n].Unlocked ? 1 : 0;
			
			ArrayPrefs.SetFloatArray("Mission" + i + "NodesUnlocked", Values);
			
			for(int n = 0; n < Missions[i].Nodes.Length; n++)
				Values[n] = Missions[i].Nodes[n].Finished ? 1 : 0;
			
			ArrayPrefs.SetFloatArray("Mission" + i + "NodesFinished", Values);
			
		}
	}
	
	/// <summary>
	/// Mirrors SaveMissionStates. A key that is not stored yet receives the inspector value as its
	/// first save, while a stored key overwrites the inspector value.
	/// </summary>
	public virtual void LoadMissionStates()
	{
		float[] Values = null;
		
		for(int i = 0; i < Missions.Length; i++)
		{
			if(!SecurePrefs.HasKey("Mission" + i + "Unlocked"))
				ArrayPrefs.SetBool("Mission" + i + "Unlocked", Missions[i].Unlocked);
			else
				Missions[i].Unlocked = ArrayPrefs.GetBool("Mission" + i + "Unlocked");
			
			if(!SecurePrefs.HasKey("Mission" + i + "Finished"))
				ArrayPrefs.SetBool("Mission" + i + "Finished", Missions[i].Finished);
			else
				Missions[i].Finished = ArrayPrefs.GetBool("Mission" + i + "Finished");

			Values = new float[Missions[i].Nodes.Length];
			
			if(!SecurePrefs.HasKey("Mission" + i + "NodesUnlocked"))
			{
				for(int n = 0; n < Missions[i].Nodes.Length; n++)
					Values[n] = Missions[i].Nodes[n].Unlocked ? 1 : 0;
				
				ArrayPrefs.SetFloatArray("Mission" + i + "NodesUnlocked", Values);
			}
			else
			{
				Values = ArrayPrefs.GetFloatArray("Mission" + i + "NodesUnlocked");
				
				// Nodes added after a save are not in the stored array and keep their defaults.
				for(int n = 0; n < Missions[i].Nodes.Length && n < Values.Length; n++)
					Missions[i].Nodes[n].Unlocked = Values[n] == 1;
			}
			
			if(!SecurePrefs.HasKey("Mission" + i + "NodesFinished"))
			{
				for(int n = 0; n < Missions[i].Nodes.Length; n++)
					Values[n] = Missions[i].Nodes[n].Finished ? 1 : 0;
				
				ArrayPrefs.SetFloatArray("Mission" + i + "NodesFinished", Values);
			}
			else
			{
				Values = ArrayPrefs.GetFloatArray("Mission" + i + "NodesFinished");
				
				for(int n = 0; n < Missions[i].Nodes.Length && n < Values.Length; n++)
					Missions[i].Nodes[n].Finished = Values[n] == 1;
			}
		}
	}
    /// <summary>
    /// Finds the scene's Campaign component for the static Manager. If there is none, Manager stays
    /// null and only a log line is written.
    /// </summary>
    public virtual void Main()
    {
        Manager = (Campaign)FindObjectOfType(typeof(Campaign));
        
        if (Manager == null)
        {
			Debug.Log("Could not locate the Campaign Manager.");
		}
    }
}
