/*
 * On enable, divides the UIRoot scale by UIManager.DefinitionScalar only while it is still exactly
 * (1, 1); with a scalar of 2 it becomes (0.5, 0.5).
 */
using UnityEngine;

public class UIRootScaler : MonoBehaviour
{	
    void OnEnable()
    {
        UIRoot thisRoot = transform.GetComponent<UIRoot>();
        Vector2 scale = thisRoot.Scale;
        if (scale == new Vector2(1.0f, 1.0f))
        {
            thisRoot.Scale = scale / UIManager.DefinitionScalar;
        }
    }
}
