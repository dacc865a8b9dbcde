using UnityEngine;

public class HUD_FadeBorder : MonoBehaviour {
    [SerializeField]
    private float lerpVal;
    public Color LerpCol = new Color();
    
	// Use this for initialization
	void Start () {
	
	}
    void OnEnable()
    {

    }
	
	// Update is called once per frame
	void Update () {
        // Pushed only when alpha differs, so changes to LerpCol's RGB alone are not applied. Needs
        // a UIBorder on this GameObject.
        if (LerpCol.a != lerpVal)
        {
            LerpCol.a = lerpVal;
            this.GetComponent<UIBorder>().Colour = LerpCol;
        }

	}
}
