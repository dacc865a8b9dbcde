/*
 * Fills an object's fields with UIElement components found under a GameObject, using reflection.
 * Fields are marked with a group key and an optional element name. BindGroupElements first maps
 * the binding object's matching instance fields by element name, or by field name when none is
 * given. It then walks the root's UIElement children and assigns each one whose GameObject name
 * matches a key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class UIFieldAttribute : Attribute
{
    private string groupKey;
    private string bindingElement;

    public UIFieldAttribute(string _groupKey, string _bindingElement)
    {
        groupKey = _groupKey;
        bindingElement = _bindingElement;
    }

    public UIFieldAttribute(string _groupKey)
    {
        groupKey = _groupKey;
        bindingElement = String.Empty;
    }

    public string GroupKey
    {
        get { return groupKey; }
    }

    public string BindingElement
    {
        get { return bindingElement; }
    }


    public static void BindGroupElements(string _groupKey, GameObject groupRoot, UnityEngine.Object bindingObject)
    {
        Dictionary<string, FieldInfo> _fieldRegistry = new Dictionary<string, FieldInfo>();

        FieldInfo[] fieldzzz = bindingObject.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        foreach (FieldInfo _fieldInfo in fieldzzz)
        {
            UIFieldAttribute[] attrs = _fieldInfo.GetCustomAttributes(
                typeof(UIFieldAttribute), true) as UIFieldAttribute[];

            // Fields without the attribute return an empty array and are skipped.
            if (attrs.Length == 1)
            {
                UIFieldAttribute _uiFormFieldAttr = attrs[0];

                if (_uiFormFieldAttr != null && _uiFormFieldAttr.GroupKey == _groupKey)
                {
                    if (_uiFormFieldAttr.BindingElement != String.Empty)
                    {
                        // If two fields map to the same key, the later one in GetFields order
                        // replaces the earlier.
                        _fieldRegistry[_uiFormFieldAttr.BindingElement] = _fieldInfo;
                    }
                    else
                    {
                        _fieldRegistry[_fieldInfo.Name] = _fieldInfo;
                    }
                }
            }
        }

        // Passing true also collects elements on inactive GameObjects.
        UIElement[] _uiElements = groupRoot.GetComponentsInChildren<UIElement>(true);

        foreach (UIElement _uiElement in _uiElements)
        {
            FieldInfo _fieldInfo;

            // Names must match exactly. When several elements share a name, the last one visited
            // is left in the field.
            if (_fieldRegistry.TryGetValue(_uiElement.gameObject.name, out _fieldInfo))
            {
                try
                {
                    // SetValue throws when the field type cannot hold this element. The exception
                    // is swallowed, so that field keeps its value and binding goes on.
                    _fieldInfo.SetValue(bindingObject, _uiElement);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
