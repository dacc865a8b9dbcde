using UnityEngine;

public class UIScaleObjectToBorder : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        DoStuff();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        DoStuff();
    }

    void DoStuff()
    {
        Vector2 RecscaleSize = new Vector2(GetComponentInParent<UIBorder>().RenderSize.width, GetComponentInParent<UIBorder>().RenderSize.height);

        transform.localScale = new Vector3(RecscaleSize.x, RecscaleSize.y, 0.0f);
    }
}
