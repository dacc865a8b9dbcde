/*
 * Property card definition that adds no members to CardDefinition; used as the parse and
 * registration type.
 */
using UnityEngine;

public class PropertyCardDefinition : CardDefinition
{
    public PropertyCardDefinition()
    {
    }
};
