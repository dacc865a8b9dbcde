/*
 * Drives a UIElement's properties from the state of the nearest UIControl on this object or an
 * ancestor. Start finds that control and the element. Each LateUpdate compares the control's State
 * with the last one seen, and on a change Apply sets every entry for the new state onto the
 * element through reflection. ModifierValue snapshots one property value into a typed slot chosen
 * by the property's type, so entries can be serialized and cloned. ModifierInfo pairs that value
 * with a state and a property name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Applies property values to a UI element according to the state of its parent control.
/// </summary>
public sealed class UIControlStateModifier : MonoBehaviour
{
	/// <summary>
	/// Holds one value in the field that matches type; the other fields keep their defaults and are
	/// ignored.
	/// </summary>
	[System.Serializable]
	public sealed class ModifierValue : System.ICloneable
	{
		public enum ValueType
		{
			Type_Invalid,
			Type_Bool,
			Type_Colour,
			Type_Enum,
			Type_Float,
			Type_Int,
			Type_Object,
			Type_Quaternion,
			Type_String,
			Type_Vector2,
			Type_Vector3,
			Type_Vector4,
		}

		public ValueType type;

		public bool boolValue;
		public Color colourValue;
		public int enumValue;
		public float floatValue;
		public int intValue;
		public UnityEngine.Object objectValue;
		public System.Type objectType;
		public Quaternion quaternionValue;
		public string stringValue;
		public Vector2 vector2Value;
		public Vector3 vector3Value;
		public Vector4 vector4Value;

		public ModifierValue()
		{
		}

		/// <summary>
		/// Reads the current value of propertyInfo from element. The switch matches the full type
		/// name, so any type not listed falls to the default branch: enums are stored as their
		/// Int32 value, UnityEngine.Object types by reference together with the declared type, and
		/// anything else stays Type_Invalid.
		/// </summary>
		public ModifierValue(PropertyInfo propertyInfo, UIElement element)
		{
			type = ValueType.Type_Invalid;

			switch (propertyInfo.PropertyType.ToString())
			{
				case "System.Boolean":
					boolValue = (bool)propertyInfo.GetValue(element, null);
					type = ValueType.Type_Bool;
					break;

				case "UnityEngine.Color":
					colourValue = (Color)propertyInfo.GetValue(element, null);
					type = ValueType.Type_Colour;
					break;

				case "System.Single":
					floatValue = (float)propertyInfo.GetValue(element, null);
					type = ValueType.Type_Float;
					break;

				case "System.Int32":
					intValue = (int)propertyInfo.GetValue(element, null);
					type = ValueType.Type_Int;
					break;

				case "UnityEngine.Quaternion":
					quaternionValue = (Quaternion)propertyInfo.GetValue(element, null);
					type = ValueType.Type_Quaternion;
					break;

				case "System.String":
					stringValue = (string)propertyInfo.GetValue(element, null);
					type = ValueType.Type_String;
					break;

				case "UnityEngine.Vector2":
					vector2Value = (Vector2)propertyInfo.GetValue(element, null);
					type = ValueType.Type_Vector2;
					break;
				
				case "UnityEngine.Vector3":
					vector3Value = (Vector3)propertyInfo.GetValue(element, null);
					type = ValueType.Type_Vector3;
					break;

				case "UnityEngine.Vector4":
					vector4Value = (Vector4)propertyInfo.GetValue(element, null);
					type = ValueType.Type_Vector4;
					break;

				default:
					if (propertyInfo.GetValue(element, null) is System.Enum)
					{
						enumValue = Convert.ToInt32(propertyInfo.GetValue(element, null));
						type = ValueType.Type_Enum;
					}
					else if (typeof(UnityEngine.Object).IsAssignableFrom(propertyInfo.PropertyType))
					{
						objectValue = (UnityEngine.Object)propertyInfo.GetValue(element, null);
						objectType = propertyInfo.PropertyType;
						type = ValueType.Type_Object;
					}
					break;
			}
		}

		/// <summary>
		/// Looks the property up by name on the element's runtime type; a missing property, or a
		/// type of Type_Invalid, changes nothing.
		/// </summary>
		public void Apply(string propertyName, UIElement element)
		{
			var propertyInfo = element.GetType().GetProperty(propertyName);
			if (propertyInfo != null)
			{
				switch (type)
				{
					case ValueType.Type_Bool:
						propertyInfo.SetValue(element, boolValue, null);
						break;

					case ValueType.Type_Colour:
						propertyInfo.SetValue(element, colourValue, null);
						break;

					case ValueType.Type_Enum:
						// Reads the property's current value only to learn its enum type, then
						// converts the stored integer back into that type; for example, a stored 2
						// becomes the member of that enum whose value is 2.
						var enumValue2 = propertyInfo.GetValue(element, null) as System.Enum;
						propertyInfo.SetValue(element, (System.Enum)Enum.ToObject(enumValue2.GetType(), enumValue), null);
						break;

					case ValueType.Type_Float:
						propertyInfo.SetValue(element, floatValue, null);
						break;

					case ValueType.Type_Int:
						propertyInfo.SetValue(element, intValue, null);
						break;

					case ValueType.Type_Object:
						propertyInfo.SetValue(element, objectValue, null);
						break;

					case ValueType.Type_Quaternion:
						propertyInfo.SetValue(element, quaternionValue, null);
						break;

					case ValueType.Type_String:
						propertyInfo.SetValue(element, stringValue, null);
						break;

					case ValueType.Type_Vector2:
						propertyInfo.SetValue(element, vector2Value, null);
						break;

					case ValueType.Type_Vector3:
						propertyInfo.SetValue(element, vector3Value, null);
						break;

					case ValueType.Type_Vector4:
						propertyInfo.SetValue(element, vector4Value, null);
						break;
				}
			}
		}

		#region ICloneable implementation
		/// <summary>
		/// Copies each field; objectValue and objectType are references, so the copy points at the
		/// same Unity object and Type.
		/// </summary>
		public object Clone()
		{
			var obj = new ModifierValue();
			obj.type = type;

			obj.boolValue = boolValue;
			obj.colourValue = colourValue;
			obj.enumValue = enumValue;
			obj.floatValue = floatValue;
			obj.intValue = intValue;
			obj.objectType = objectType;
			obj.objectValue = objectValue;
			obj.quaternionValue = quaternionValue;
			obj.stringValue = stringValue;
			obj.vector2Value = vector2Value;
			obj.vector3Value = vector3Value;
			obj.vector4Value = vector4Value;

			return obj;
		}
		#endregion
	}

	[System.Serializable]
	public sealed class ModifierInfo : System.ICloneable, IEquatable<ModifierInfo>
	{
		public UIControl.StateType state;
		public string propertyName;
		public ModifierValue propertyValue;

		public ModifierInfo()
		{
		}

		/// <summary>
		/// Compares state and propertyName only, so two entries for the same property in the same
		/// state are equal whatever their values.
		/// </summary>
		public bool Equals(ModifierInfo other)
		{
			return (state == other.state) && (propertyName == other.propertyName);
		}

		#region ICloneable implementation
		public object Clone()
		{
			var obj = new ModifierInfo();
			obj.state = state;
			obj.propertyName = propertyName;
			// Clones the value as well, so editing the copy's value leaves the original unchanged.
			obj.propertyValue = (ModifierValue)propertyValue.Clone();

			return obj;
		}
		#endregion

		public void Apply(UIElement element)
		{
			propertyValue.Apply(propertyName, element);
		}
	}

	#region Private members
	[SerializeField]
	protected List<ModifierInfo> modifiers = new List<ModifierInfo>();

	protected UIControl control = null;
	protected UIElement element = null;

	/// <summary>
	/// Starts at -1 so the first LateUpdate after Start applies the current state, unless StateType
	/// has a member whose value is -1.
	/// </summary>
	protected UIControl.StateType previousState = (UIControl.StateType)(-1);
	#endregion

	#region Accessors
	/// <summary>
	/// The setter replaces the whole list; nothing is reapplied until the control's state next
	/// changes.
	/// </summary>
	public List<ModifierInfo> Modifiers
	{
		get
		{
			return modifiers;
		}

		set
		{
			modifiers = value;
		}
	}

	public UIControl Control
	{
		get
		{
			return control;
		}
	}
	#endregion

	#region Functions
	/// <summary>
	/// Finds the parent UIControl.
	/// </summary>
	public UIControl FindControl()
	{
		// The search starts at this object, so a UIControl on the same GameObject wins over any
		// ancestor; the result is null if none exists up to the root.
		Transform currentTransform = transform;
		UIControl result = null;

		while (currentTransform != null)
		{
			result = currentTransform.GetComponent<UIControl>();	

			if (result != null)
			{
				return result;
			}

			currentTransform = currentTransform.parent;
		}

		return null;
	}

	/// <summary>
	/// Applies the specified state.
	/// </summary>
	/// <param name='state'>
	/// State.
	/// </param>
	public void Apply(UIControl.StateType state)
	{
		// Fetches the element lazily, so Apply also works when called before Start.
		if (element == null)
		{
			element = GetComponent<UIElement>();
		}

		if (element != null)
		{
			// Entries apply in list order, so a later entry for the same state and property
			// overwrites an earlier one.
			foreach (ModifierInfo modifier in modifiers)
			{
				if (modifier.state == state)
				{
					modifier.propertyValue.Apply(modifier.propertyName, element);
				}
			}
		}
	}

	/// <summary>
	/// Initializes the object.
	/// </summary>
	public void Start()
	{
		// The control is looked up only here, so reparenting later does not change which control
		// is watched.
		control = FindControl();
		element = GetComponent<UIElement>();
		previousState = (UIControl.StateType)(-1);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public void LateUpdate()
	{
		// LateUpdate runs after every Update in the frame, so a state set during Update is applied
		// in the same frame; if Start found no control, nothing is ever applied from here.
		if (control != null && control.State != previousState)
		{
			Apply(control.State);
			previousState = control.State;
		}
	}
	#endregion
}
