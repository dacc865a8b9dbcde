/*
 * Lets weapon parts find where to attach to one another. Each part maps the second
 * underscore-separated token of its locator children's names to that transform. It takes its own
 * part name from the last non-numeric token of its GameObject name. Part B attaches to part A when
 * A has a locator keyed by B's part name.
 */
using UnityEngine;
using System.Collections.Generic;

public class MetaWeaponPart : MonoBehaviour
{
    private Dictionary<string, Transform> locatorMap = new Dictionary<string, Transform>();
    private string partName = string.Empty;

    private void Awake()
    {
        EnumerateLocators("locator");
    }

    /// <summary>
    /// Example: a child "locator_Barrel" maps "Barrel" to that child. The prefix only has to appear
    /// inside the first token, duplicate keys overwrite earlier ones, and re-enumerating keeps
    /// existing entries.
    /// </summary>
    public void EnumerateLocators(string locatorPrefix)
    {
        Transform[] tfs = GetComponentsInChildren<Transform>(true);

        foreach(Transform tf in tfs)
        {
            string[] pieces = tf.name.Split(new char[] { '_' });
            if (pieces.Length > 1 && pieces[0].Contains(locatorPrefix))
            {
                locatorMap[pieces[1]] = tf;
            }
        }
    }

    private Transform FindLocator(GameObject part)
    {
        Transform tf = null;

        MetaWeaponPart mwp = part.GetComponent<MetaWeaponPart>();
        if(mwp != null)
        {
            string partName = mwp.PartName();
            locatorMap.TryGetValue(partName, out tf);
        }

        return tf;
    }

    /// <summary>
    /// Computed once and cached. A purely numeric last token is skipped, so "Rifle_Barrel_02" gives
    /// "Barrel".
    /// </summary>
    private string PartName()
    {
        if (partName == string.Empty)
        {
            string[] pieces = name.Split(new char[] { '_' });
            string pieceName = pieces[pieces.Length - 1];

            //  Try to filter off any numeric suffixes
            int test = 0;
            if (int.TryParse(pieceName, out test))
            {
                pieceName = pieces[pieces.Length - 2];
            }

            partName = pieceName;
        }
        return partName;
    }

    /// <summary>
    /// First locator, in instance order, that any other instance offers for the child; null when
    /// none does.
    /// </summary>
    public static Transform FindParent(GameObject child, IList<GameObject> instances)
    {
        foreach(GameObject candidate in instances)
        {
            if (child != candidate)
            {
                MetaWeaponPart mwp = candidate.GetComponent<MetaWeaponPart>();
                if(mwp != null)
                {
                    Transform locator = mwp.FindLocator(child);
                    if(locator != null)
                    {
                        return locator;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// First instance whose part name exactly equals findName, or null.
    /// </summary>
    public static Transform FindPart(string findName, System.Collections.Generic.List<GameObject> instances)
    {
        foreach (GameObject candidate in instances)
        {
            MetaWeaponPart mwp = candidate.GetComponent<MetaWeaponPart>();
            if(mwp != null)
            {
                if (mwp.PartName() == findName)
                    return candidate.transform;
            }            
        }

        return null;
    }
}
