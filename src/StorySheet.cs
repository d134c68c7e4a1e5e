/*
 * Serializable dialogue data: an end action with an integer parameter, and a line's images,
 * speaker, text, background and letter pause.
 */
using UnityEngine;


[System.Serializable]
public class DialogueAction
{
	public NodeEndActions Action;
	public int Parameter;
}


[System.Serializable]
public class DialogueEntry
{
	public string leftImage;
	public string rightImage;
	public string avatarName;
	public string dialogueText;
	public string sceneBG; // used for Battle - determine scenery
	public float letterPause = 0.1f;
}
