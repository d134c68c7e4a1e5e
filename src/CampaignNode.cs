/*
 * Holds the serializable settings of one campaign node: both sides' presets and levels, location,
 * unlock and finish state, and its end actions.
 */
using System;

[Serializable]
public class NodeEndAction
{
      /// <summary>
      /// Paired with Parameter, an integer argument for this action.
      /// </summary>
      public NodeEndActions Action;
      public int Parameter;
}
[Serializable]
public class CampaignNode
{
      public NodeType nodeType = NodeType.Enemy;
      public int P1PresetIndex = 0;
      public int P1PresetLevel = 0;
      public int P2PresetIndex = 9;
      public int P2PresetLevel = 1;
      public int LocationIndex = 0;
      public bool Unlocked = false;
      public bool Finished = false;
      public int itemIndex = 0;
      public int AccessCount = 0;
      public NodeEndAction[] nodeEndActions;
}
