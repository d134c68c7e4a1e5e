/*
 * Spawns, at the origin, the Resources/Dialogues prefab whose name is found at
 * Game.DialogueState's index in Dialogues.
 */
using UnityEngine;

[System.Serializable]
public class DialogueManager : MonoBehaviour
{
    public string[] Dialogues;
    
    public virtual void Awake()
    {
        GameObject thisDialogue = (GameObject)Resources.Load("Dialogues/" + Dialogues[(int)Game.DialogueState]);
        
        Instantiate(thisDialogue, Vector3.zero, Quaternion.identity);
    }
    
    public virtual void Main()
    {
        
    }
}
