/*
 * Maps section prefabs and sub-scene names to this trigger. SectionController claims an available
 * trigger by clearing Available, and Detach hands it back so the controller deactivates, frees and
 * reparents it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SectionTrigger : MonoBehaviour
{   
    [System.Serializable]
    public class SectionMap
    {
        public GameObject sectionPrefab;
        public string subScene = "A";
    }
    
    public List<SectionMap> sectionMapping = new List<SectionMap>();
    
    private bool available = true;
    
    public bool Available
    {
        get
        {
            return available;
        }
        set
        {
            available = value;
        }
    }
        
    void Start ()
    {
    }
    
    public void Detach ()
    {
       MonoSingleton<SectionController>.Instance.DetachSection(this);
    }
}
