/*
 * Aligns this camera with the object in mayaCamera at Start, turned to face the opposite way, and
 * then parents it there so it follows that object. It also derives the Unity field of view from
 * mayaCameraAngleOfView.
 */
using UnityEngine;

public class MayaCameraConverter : MonoBehaviour
{
    public GameObject mayaCamera;
    public float mayaCameraAngleOfView;

    void Start()
    {
        if (mayaCamera != null)
        {
            Transform thisCameraTransform = GetComponent<Camera>().transform;
            thisCameraTransform.position = mayaCamera.transform.position;
            // Rotating by 180 degrees about the local up axis reverses the facing direction.
            // Setting the parent after the pose keeps that world pose.
            thisCameraTransform.rotation = mayaCamera.transform.rotation * Quaternion.Euler(0, 180, 0);
            thisCameraTransform.parent = mayaCamera.transform;
        }

        if (mayaCameraAngleOfView >= 0)
        {
            // The angle is scaled by 0.596, so 50 gives a field of view of 29.8. Negative values
            // only log an error and leave the field of view unchanged.
            GetComponent<Camera>().fov = mayaCameraAngleOfView*0.596f;
        }
        else
        {
            Debug.LogError("mayaCameraAngleOfView should be greater than 0. It's = " + mayaCameraAngleOfView);
        }
    }
}
