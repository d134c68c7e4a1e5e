using System;

/// <summary>
/// One mission of the story campaign; Campaign saves its flags and those of its nodes.
/// </summary>
[Serializable]
public class CampaignEntry
{
	public CampaignNode[] Nodes;
	public bool Unlocked = false;
	public bool Finished = false;
}
