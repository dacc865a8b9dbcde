/*
 * A component holding a content ID and target string; Unity serializes these public fields per
 * object.
 */
using UnityEngine;
using ZALVATIA.Collections;
using P31RestKit;

public class RemoteUIContentRef : MonoBehaviour
{
    public string contentID;
    public string contentTarget;
}
