/*
 * Static helpers for the UI element tree: rounding positions to whole screen units, scaling sizes
 * by UIManager.DefinitionScalar, computing and outlining an element's world-space bounds, and
 * converting an element hierarchy to and from XML. Serialize walks the tree from a root. For each
 * element it writes the class, name and layer, then the SerializeField fields, skipping most whose
 * values match a freshly created component of the same type. It then recurses through decorator,
 * panel and control children. Deserialize reads that layout back: it creates one GameObject per
 * Element node, adds the named component, sets fields by reflection and parents each new object
 * under the one above it. Afterwards it restores panel child order by matching the names saved in
 * each panel's UIElement list against the children it created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

using UnityEngine;

/// <summary>
/// Holds no state of its own. The scaling overloads read UIManager.DefinitionScalar on every call,
/// so a change to that value affects the next call.
/// </summary>
public static class UIUtility
{
  /// <summary>
  /// Rounds x and y to whole units and leaves z untouched. Mathf.Round sends exact halves to the
  /// even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
  /// </summary>
  public static Vector3 RoundToScreenCoordinates(Vector3 coord)
  {
    return new Vector3(Mathf.Round(coord.x), Mathf.Round(coord.y), coord.z);
  }

  /// <summary>
  /// Rounds every element in place with the same rule as the single-vector overload. A null array
  /// is ignored and an empty one does nothing.
  /// </summary>
  public static void RoundToScreenCoordinates(Vector3[] coords)
  {
    if (coords != null)
    {
      for (int i = 0; i < coords.Length; ++i)
      {
        Vector3 temp = coords[i];
        temp.x = Mathf.Round(temp.x);
        temp.y = Mathf.Round(temp.y);

        coords[i] = temp;
      }
    }
  }

  /// <summary>
  /// List version of the in-place rounding. A null list is ignored, and z of each vector is kept.
  /// </summary>
  public static void RoundToScreenCoordinates(List<Vector3> coords)
  {
    if (coords != null)
    {
      for (int i = 0; i < coords.Count; ++i)
      {
        // The list indexer returns a copy of the Vector3 struct, so the rounded copy must be
        // stored back through coords[i]; changing temp alone would leave the list as it was.
        Vector3 temp = coords[i];
        temp.x = Mathf.Round(temp.x);
        temp.y = Mathf.Round(temp.y);

        coords[i] = temp;
      }
    }
  }


  /// <summary>
  /// Multiplies by UIManager.DefinitionScalar, and the int cast truncates toward zero rather than
  /// rounding. For example, 15 with a scalar of 1.5 gives 22.5, returned as 22.
  /// </summary>
  public static int AdjustForDefinition(int value)
  {
    return (int)(value * UIManager.DefinitionScalar);
  }


  /// <summary>
  /// The float overload keeps the fraction, so 15 at a scalar of 1.5 stays 22.5.
  /// </summary>
  public static float AdjustForDefinition(float value)
  {
    return (value * UIManager.DefinitionScalar);
  }


  /// <summary>
  /// Writes the scaled width and height into the caller's result instead of returning a new Size.
  /// Neither dimension is rounded, and value itself is only read.
  /// </summary>
  public static void AdjustForDefinition(Size value, ref Size result)
  {
    float r = UIManager.DefinitionScalar;
    result.width = value.width * r;
    result.height = value.height * r;
  }


  /// <summary>
  /// Returns a new Size with both dimensions multiplied by the scalar and no rounding.
  /// </summary>
  public static Size AdjustForDefinition(Size value)
  {
    float r = UIManager.DefinitionScalar;
    return new Size(value.width * r, value.height * r);
  }


  /// <summary>
  /// RectOffset holds ints, so each scaled edge is rounded with Mathf.RoundToInt, which also sends
  /// halves to even. For example, a left of 5 at scalar 1.5 gives 7.5, stored as 8.
  /// </summary>
  public static RectOffset AdjustForDefinition(RectOffset value)
  {
    float r = UIManager.DefinitionScalar;
    return new RectOffset(Mathf.RoundToInt(value.left*r),
                          Mathf.RoundToInt(value.right*r),
                          Mathf.RoundToInt(value.top*r),
                          Mathf.RoundToInt(value.bottom*r));
  }


  /// <summary>
  /// Draws the element's rendered rectangle as four debug lines in the given colour. Debug.DrawLine
  /// without a duration lasts a single frame, so the call has to repeat every frame to stay
  /// visible.
  /// </summary>
  public static void DebugOutlineElement(UIElement element, Color colour)
  {
    // Builds the rectangle in local space around the pivot. With pivot (0.5, 0.5) and a 100 by 40
    // render size, left is -50, right 50, top -20 and bottom 20.
    float left = -(element.RenderTransform.pivot.x * element.RenderSize.width);
    float right = left + element.RenderSize.width;
    float top = -(element.RenderTransform.pivot.y * element.RenderSize.height);
    float bottom = top + element.RenderSize.height;

    // Corners sit at local z -1 and go through the element's transform into world space, so the
    // scale and rotation of the element and its parents apply to the outline.
    Vector3 p1 = element.transform.TransformPoint(new Vector3(left, top, -1f));
    Vector3 p2 = element.transform.TransformPoint(new Vector3(right, top, -1f));
    Vector3 p3 = element.transform.TransformPoint(new Vector3(right, bottom, -1f));
    Vector3 p4 = element.transform.TransformPoint(new Vector3(left, bottom, -1f));

    // Joins the corners in the order p1, p2, p3, p4 and back to p1 to close the outline.
    Debug.DrawLine(p1, p2, colour);
    Debug.DrawLine(p2, p3, colour);
    Debug.DrawLine(p3, p4, colour);
    Debug.DrawLine(p4, p1, colour);
  }

  /// <summary>
  /// Extension method giving the element's render rectangle in world units. It starts from the same
  /// pivot-relative edges as DebugOutlineElement, but at local z 1.
  /// </summary>
  public static Rect CalculateRenderRect(this UIElement element)
  {
    float left = -(element.RenderTransform.pivot.x * element.RenderSize.width);
    float right = left + element.RenderSize.width;
    float top = -(element.RenderTransform.pivot.y * element.RenderSize.height);
    float bottom = top + element.RenderSize.height;

    // Only the top-left and bottom-right corners are transformed, and the result is built from
    // these two points alone, so it is always axis-aligned.
    Vector3 p1 = element.transform.TransformPoint(new Vector3(left, top, 1f));
    Vector3 p2 = element.transform.TransformPoint(new Vector3(right, bottom, 1f));

    // The y axis is flipped. y is the negated world y of the bottom-right corner, height works out
    // to p1.y minus p2.y, and x and width come straight from the two corners.
    return new Rect(p1.x, -p2.y, p2.x - p1.x, (-p2.y) - -p1.y);
  }

  #region Serialization

  /// <summary>
  /// Entry point that builds a document shaped UI, then Elements, then one Element per node, filled
  /// by recursing from root. A null root yields the UI and Elements skeleton with no Element
  /// inside.
  /// </summary>
  public static XmlDocument Serialize(UIElement root)
  {
    XmlDocument xmlDoc = new XmlDocument();

    if (xmlDoc == null)
    {
      return null;
    }

    // Deserialize looks up the first UI element and then its Elements child, so both names must
    // stay in step with the reader.
    XmlNode uiNode = xmlDoc.CreateElement("UI");
    XmlNode elementsNode = xmlDoc.CreateElement("Elements");
    xmlDoc.AppendChild(uiNode);
    uiNode.AppendChild(elementsNode);

    UIUtility.Serialize(xmlDoc, elementsNode, root);

    return xmlDoc;
}

  /// <summary>
  /// Appends one Element node for element under parentNode, followed by its Properties node and
  /// then a nested Elements node holding its children. A null element adds nothing, so empty child
  /// slots leave no trace.
  /// </summary>
  private static void Serialize(XmlDocument xmlDoc, XmlNode parentNode, UIElement element)
  {
    if (element == null)
    {
      return;
    }

    // Reflection over public and non-public instance fields. The loop below keeps only fields that
    // carry Unity's SerializeField attribute, so a public field without it is never written.
    FieldInfo[] fieldInfo = element.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    XmlNode elementNode = xmlDoc.CreateElement("Element");
    XmlAttribute nameAttribute = xmlDoc.CreateAttribute("name");
    XmlAttribute classAttribute = xmlDoc.CreateAttribute("class");
    XmlAttribute layerAttribute = xmlDoc.CreateAttribute("layer");
    nameAttribute.Value = element.name;
    // Only the short type name is stored, without namespace or assembly. Deserialize hands this
    // exact string to Type.GetType.
    classAttribute.Value = element.GetType().Name;
    // The layer is stored by name and turned back into a number with LayerMask.NameToLayer on
    // load.
    layerAttribute.Value = LayerMask.LayerToName(element.gameObject.layer);
    elementNode.Attributes.Append(classAttribute);
    elementNode.Attributes.Append(nameAttribute);
    elementNode.Attributes.Append(layerAttribute);

    // The active and enabled attributes are written only when false, so their absence means true.
    // Deserialize leaves the new object's defaults alone when they are missing.
    if (!element.gameObject.activeSelf)
    {
      XmlAttribute activeAttribute = xmlDoc.CreateAttribute("active");
      activeAttribute.Value = element.gameObject.activeSelf.ToString();
      elementNode.Attributes.Append(activeAttribute);
    }

    if (!element.enabled)
    {
      XmlAttribute activeAttribute = xmlDoc.CreateAttribute("enabled");
      activeAttribute.Value = element.enabled.ToString();
      elementNode.Attributes.Append(activeAttribute);
    }

    parentNode.AppendChild(elementNode);

    XmlNode propertiesNode = xmlDoc.CreateElement("Properties");
    elementNode.AppendChild(propertiesNode);

    // Temporary game object for storing a throwaway UIElement.  This is only required to get at fields with default values.
    GameObject tempGo = new GameObject();
    // The throwaway component has the element's runtime type, so a derived class is compared
    // against its own defaults rather than a base class's.
    UIElement tempElement = tempGo.AddComponent(element.GetType()) as UIElement;

    // Groups fields by declaring type name so that one XML comment can head each group. Array.Sort
    // is not stable, so field order inside a group need not follow declaration order.
    Array.Sort(fieldInfo, delegate (FieldInfo a, FieldInfo b)
    {
      return a.DeclaringType.ToString().CompareTo(b.DeclaringType.ToString());
    });

    // Remembers the last group heading written. It starts empty so that the first written field
    // always emits a heading.
    string currentDeclaringClass = string.Empty;
    foreach (FieldInfo fi in fieldInfo)
    {
      object[] attributes = fi.GetCustomAttributes(true);
      foreach (object attribute in attributes)
      {
        SerializeField sf = attribute as SerializeField;
        if (sf != null)
        {
          object value = fi.GetValue(element);
          object defaultValue = fi.GetValue(tempElement);

          // Skip rules. A null field is dropped only when the default is also null. A Unity object
          // that compares equal to null, such as a destroyed one, is dropped when the default is
          // null. Any other value is dropped when its ToString matches the default's.
          if (value == null)
          {
            if (value == null && defaultValue == null)
            {
              continue;
            }
          }
          else if (value is UnityEngine.Object)
          {
            if ((value as UnityEngine.Object) == null && defaultValue == null)
            {
              continue;
            }
          }
          else if (defaultValue != null && !(value is IEnumerable) && value.ToString() == defaultValue.ToString())
          {
            continue;
          }

          // A new declaring type starts a group, marked by an XML comment holding the full type
          // name. When read back, a comment node's name matches no field, so it is passed over.
          if (fi.DeclaringType.ToString() != currentDeclaringClass)
          {
            XmlComment commentNode = xmlDoc.CreateComment(fi.DeclaringType.ToString());
            currentDeclaringClass = fi.DeclaringType.ToString();
            propertiesNode.AppendChild(commentNode);
          }

          // Upper-cases the first letter, so a field named width becomes a Width node. Deserialize
          // matches names ignoring case, so it still finds the field.
          XmlNode fieldNode = xmlDoc.CreateElement(char.ToUpper(fi.Name[0]) + fi.Name.Substring(1));
          // Dispatch uses the CLR type's short Name. A type not listed here that is also not an
          // enum gets an empty node with no attributes.
          switch (fi.FieldType.Name)
          {
            case "Boolean":
            case "Single":
            case "Int16":
            case "Int32":
            case "Int64":
            case "String":
            {
              // Numbers, booleans and strings share a single value attribute. A null string is
              // written as an empty value, because Convert.ToString returns an empty string for
              // null.
              XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
              valueAttribute.Value = Convert.ToString(value);
              fieldNode.Attributes.Append(valueAttribute);
              break;
            }
            case "Color":
            {
              XmlAttribute r = xmlDoc.CreateAttribute("r");
              XmlAttribute g = xmlDoc.CreateAttribute("g");
              XmlAttribute b = xmlDoc.CreateAttribute("b");
              XmlAttribute a = xmlDoc.CreateAttribute("a");

              // Each channel uses float.ToString, which follows the current culture, and
              // Deserialize reads it back with float.TryParse under the same culture rules.
              r.Value = ((Color)value).r.ToString();
              g.Value = ((Color)value).g.ToString();
              b.Value = ((Color)value).b.ToString();
              a.Value = ((Color)value).a.ToString();

              fieldNode.Attributes.Append(r);
              fieldNode.Attributes.Append(g);
              fieldNode.Attributes.Append(b);
              fieldNode.Attributes.Append(a);
              break;
            }
            // Asset and scene references such as materials, cameras, atlases and font styles are
            // stored by object name only. On load they are found again by that name among loaded
            // objects.
            case "Material":
            {
              XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
              valueAttribute.Value = ((UnityEngine.Material)value).name;
              fieldNode.Attributes.Append(valueAttribute);
              break;
            }
            case "Camera":
            {
              XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
              valueAttribute.Value = ((UnityEngine.Camera)value).name;
              fieldNode.Attributes.Append(valueAttribute);
              break;
            }
            case "UIAtlas":
            {
              XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
              valueAttribute.Value = ((UIAtlas)value).name;
              fieldNode.Attributes.Append(valueAttribute);
              break;
            }
            case "UIFontStyle":
            {
              XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
              valueAttribute.Value = ((UIFontStyle)value).name;
              fieldNode.Attributes.Append(valueAttribute);
              break;
            }
            case "Size":
            {
              XmlAttribute width = xmlDoc.CreateAttribute("width");
              XmlAttribute height = xmlDoc.CreateAttribute("height");

              width.Value = ((Size)value).width.ToString();
              height.Value = ((Size)value).height.ToString();

              fieldNode.Attributes.Append(width);
              fieldNode.Attributes.Append(height);
              break;
            }
            // A Rect is stored by its edges rather than position and size. For example, x 10, y 5,
            // width 100, height 40 is written as left 10, right 110, top 5 and bottom 45.
            case "Rect":
            {
              XmlAttribute left = xmlDoc.CreateAttribute("left");
              XmlAttribute right = xmlDoc.CreateAttribute("right");
              XmlAttribute top = xmlDoc.CreateAttribute("top");
              XmlAttribute bottom = xmlDoc.CreateAttribute("bottom");

              left.Value = ((Rect)value).xMin.ToString();
              right.Value = ((Rect)value).xMax.ToString();
              top.Value = ((Rect)value).yMin.ToString();
              bottom.Value = ((Rect)value).yMax.ToString();

              fieldNode.Attributes.Append(left);
              fieldNode.Attributes.Append(right);
              fieldNode.Attributes.Append(top);
              fieldNode.Attributes.Append(bottom);
              break;
            }
            // RectOffset edges are ints and are written unchanged.
            case "RectOffset":
            {
              XmlAttribute left = xmlDoc.CreateAttribute("left");
              XmlAttribute right = xmlDoc.CreateAttribute("right");
              XmlAttribute top = xmlDoc.CreateAttribute("top");
              XmlAttribute bottom = xmlDoc.CreateAttribute("bottom");

              left.Value = ((RectOffset)value).left.ToString();
              right.Value = ((RectOffset)value).right.ToString();
              top.Value = ((RectOffset)value).top.ToString();
              bottom.Value = ((RectOffset)value).bottom.ToString();

              fieldNode.Attributes.Append(left);
              fieldNode.Attributes.Append(right);
              fieldNode.Attributes.Append(top);
              fieldNode.Attributes.Append(bottom);
              break;
            }
            // Generic lists are handled by their element type name. A list of any other element
            // type produces an empty field node.
            case "List`1":
            {
              switch (fi.FieldType.GetGenericArguments()[0].Name)
              {
                case "UIGridRow":
                {
                  List<UIGridRow> gridRows = value as List<UIGridRow>;
                  // An empty list leaves an empty field node. On load that adds no rows, so the
                  // grid keeps whatever definitions a new component starts with.
                  if (gridRows.Count > 0)
                  {
                    foreach (UIGridRow row in gridRows)
                    {
                      // Each row becomes a RowDefinition carrying its length's unit and value plus
                      // its min and max height, the four attributes Deserialize reads back.
                      XmlElement rowDefinition = xmlDoc.CreateElement("RowDefinition");
                      XmlAttribute unit = xmlDoc.CreateAttribute("unit");
                      XmlAttribute rowValue = xmlDoc.CreateAttribute("value");
                      XmlAttribute min = xmlDoc.CreateAttribute("min");
                      XmlAttribute max = xmlDoc.CreateAttribute("max");
                      unit.Value = row.Height.GridUnitType.ToString();
                      rowValue.Value = row.Height.Value.ToString();
                      min.Value = row.MinHeight.ToString();
                      max.Value = row.MaxHeight.ToString();
                      rowDefinition.Attributes.Append(unit);
                      rowDefinition.Attributes.Append(rowValue);
                      rowDefinition.Attributes.Append(min);
                      rowDefinition.Attributes.Append(max);
                      fieldNode.AppendChild(rowDefinition);
                    }
                  }
                  break;
                }
                case "UIGridColumn":
                {
                  List<UIGridColumn> gridCols = value as List<UIGridColumn>;
                  if (gridCols.Count > 0)
                  {
                    foreach (UIGridColumn col in gridCols)
                    {
                      // Columns use the same format as rows, with widths in place of heights.
                      XmlElement columnDefinition = xmlDoc.CreateElement("ColumnDefinition");
                      XmlAttribute unit = xmlDoc.CreateAttribute("unit");
                      XmlAttribute columnValue = xmlDoc.CreateAttribute("value");
                      XmlAttribute min = xmlDoc.CreateAttribute("min");
                      XmlAttribute max = xmlDoc.CreateAttribute("max");
                      unit.Value = col.Width.GridUnitType.ToString();
                      columnValue.Value = col.Width.Value.ToString();
                      min.Value = col.MinWidth.ToString();
                      max.Value = col.MaxWidth.ToString();
                      columnDefinition.Attributes.Append(unit);
                      columnDefinition.Attributes.Append(columnValue);
                      columnDefinition.Attributes.Append(min);
                      columnDefinition.Attributes.Append(max);
                      fieldNode.AppendChild(columnDefinition);
                    }
                  }
                  break;
                }
                case "UIElement":
                {
                  // Children are stored by GameObject name only. The child elements themselves are
                  // written by the recursion at the end, and these names only restore their order
                  // on load.
                  List<UIElement> children = value as List<UIElement>;
                  if (children.Count > 0)
                  {
                    foreach (UIElement child in children)
                    {
                      XmlElement childElement = xmlDoc.CreateElement("Child");
                      XmlAttribute childElementName = xmlDoc.CreateAttribute("name");
                      childElementName.Value = child.name;
                      childElement.Attributes.Append(childElementName);
                      fieldNode.AppendChild(childElement);
                    }
                  }
                  break;
                }
                default:
                {
                  break;
                }
              }
              break;
            }
            default:
            {
              // Enums are written by their ToString name. Any other unlisted type leaves the field
              // node without a value attribute.
              if (fi.FieldType.IsEnum)
              {
                XmlAttribute valueAttribute = xmlDoc.CreateAttribute("value");
                valueAttribute.Value = value.ToString();
                fieldNode.Attributes.Append(valueAttribute);
              }
              break;
            }
          }
          // The node is appended even when no case added anything, so unsupported types still
          // appear as empty elements.
          propertiesNode.AppendChild(fieldNode);
        }
      }
    }

    // Object.Destroy works only in play mode, so edit mode uses DestroyImmediate. Destroy is
    // deferred to the end of the frame, so in play mode the temporary object exists until then.
    if (UnityEngine.Application.isPlaying)
    {
      UnityEngine.Object.Destroy(tempGo);
    }
    else
    {
      UnityEngine.Object.DestroyImmediate(tempGo);
    }

    // Children are found by trying UIDecorator, then UIPanel, then UIControl. A decorator never
    // reaches the other checks, and a panel with no children falls through to the control check.
    UIDecorator decorator = element as UIDecorator;
    if (decorator)
    {
      if (decorator.Child != null)
      {
        // Each level of nesting gets its own Elements node inside the parent Element, which is the
        // shape the private Deserialize walks.
        XmlNode childrenNode = xmlDoc.CreateElement("Elements");
        elementNode.AppendChild(childrenNode);

        UIUtility.Serialize(xmlDoc, childrenNode, decorator.Child);
      }
    }
    else
    {
      UIPanel panel = element as UIPanel;
      // A panel's children are written in list order, each as a sibling Element node.
      if (panel && panel.Children.Count > 0)
      {
        XmlNode childrenNode = xmlDoc.CreateElement("Elements");
        elementNode.AppendChild(childrenNode);
        foreach (UIElement child in panel.Children)
        {
          UIUtility.Serialize(xmlDoc, childrenNode, child);
        }
      }
      else
      {
        UIControl control = element as UIControl;
        if (control && control.Child != null)
        {
          XmlNode childrenNode = xmlDoc.CreateElement("Elements");
          elementNode.AppendChild(childrenNode);

          UIUtility.Serialize(xmlDoc, childrenNode, control.Child);
        }
      }
    }
  }

  #endregion Serialization

  #region Deserialization

  /// <summary>
  /// Rebuilds the tree under parent from a document in the shape Serialize produces. Any exception,
  /// for example from an unknown grid unit name, is swallowed, so objects created before it stay in
  /// the scene and the rest are not built.
  /// </summary>
  public static void Deserialize(XmlDocument xmlDoc, Transform parent)
  {
    if (xmlDoc == null)
    {
      return;
    }

    try
    {
      // GetElementsByTagName searches the whole document. When no UI element exists, the indexer
      // returns null and nothing is built.
      XmlElement rootElement = xmlDoc.GetElementsByTagName("UI")[0] as XmlElement;
      if (rootElement != null)
      {
        Deserialize(rootElement, parent);
      }
    }
    catch (Exception)
    {
    }
  }

  /// <summary>
  /// Creates every Element found under the first Elements child of parentElement as a child of
  /// parent. It then calls itself on each one, so that Element's own Elements become children of
  /// the object just created. The break at the end stops after the first Elements node.
  /// </summary>
  private static void Deserialize(XmlElement parentElement, Transform parent)
  {
    for (XmlNode child = parentElement.FirstChild; child != null; child = child.NextSibling)
    {
      if (child.Name == "Elements")
      {
        for (XmlNode childElement = child.FirstChild; childElement != null; childElement = childElement.NextSibling)
        {
          if (childElement.Name == "Element")
          {
            // Any of these attributes may be missing, and each is applied only when present.
            XmlElement xmlElement = childElement as XmlElement;

            XmlAttribute classAttribute = xmlElement.Attributes["class"];
            XmlAttribute nameAttribute = xmlElement.Attributes["name"];
            XmlAttribute layerAttribute = xmlElement.Attributes["layer"];
            XmlAttribute activeAttribute = xmlElement.Attributes["active"];
            XmlAttribute enabledAttribute = xmlElement.Attributes["enabled"];

            // The GameObject exists before the class is looked at, so an Element without a class
            // attribute still produces a bare object in the hierarchy.
            GameObject uiEle = new GameObject();
            if (uiEle != null)
            {
              // Names from this element's saved UIElement list. They are filled while reading
              // Properties and used after the recursion to restore child order.
              List<string> children = new List<string>();

              if (nameAttribute != null)
              {
                uiEle.name = nameAttribute.Value;
              }

              if (layerAttribute != null)
              {
                uiEle.layer = LayerMask.NameToLayer(layerAttribute.Value);
              }

              bool boolValue;
              // The active state is applied before the component is added, so an inactive Element
              // gets its component on an already inactive object.
              if (activeAttribute != null && bool.TryParse(activeAttribute.Value, out boolValue))
              {
                uiEle.SetActive(boolValue);
              }

              if (classAttribute != null)
              {
                // If the resolved type is not a UIElement, the as-cast yields null and no
                // properties or enabled flag are applied.
                UIElement element = uiEle.AddComponent(System.Type.GetType(classAttribute.Value)) as UIElement;
                if (element)
                {
                  if (enabledAttribute != null && bool.TryParse(enabledAttribute.Value, out boolValue))
                  {
                    element.enabled = boolValue;
                  }

                  // Move onto the Properties if there should be any children.
                  for (XmlNode node = xmlElement.FirstChild; node != null; node = node.NextSibling)
                  {
                    // Only the first Properties node is read; the break after it ends the search.
                    if (node.Name == "Properties")
                    {
                      if (node.HasChildNodes)
                      {
                        // Fields are looked up on the runtime type and matched to node names
                        // ignoring case, which undoes the capitalisation Serialize applied. Nodes
                        // with no matching field are skipped.
                        FieldInfo[] fieldInfo = element.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                          string propertyName = childNode.Name;
                          int infoIndex = CollectionExtensionMethods.FindIndex(fieldInfo, 0, x => string.Compare(x.Name, propertyName, StringComparison.OrdinalIgnoreCase) == 0 ? true : false);
                          if (infoIndex != -1)
                          {
                            FieldInfo info = fieldInfo[infoIndex];
                            // Values go straight into the fields by reflection, without running
                            // any property setters. Numbers and booleans are set only when they
                            // parse; otherwise the component keeps its own value.
                            switch (info.FieldType.Name)
                            {
                              case "Boolean":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                bool boolValueField;
                                if (valueAttribute != null && bool.TryParse(valueAttribute.Value, out boolValueField))
                                {
                                  info.SetValue(element, boolValueField);
                                }
                                break;
                              }
                              case "Int16":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                short valueField;
                                if (valueAttribute != null && short.TryParse(valueAttribute.Value, out valueField))
                                {
                                  info.SetValue(element, valueField);
                                }
                                break;
                              }
                              case "Int32":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                int valueField;
                                if (valueAttribute != null && int.TryParse(valueAttribute.Value, out valueField))
                                {
                                  info.SetValue(element, valueField);
                                }
                                break;
                              }
                              case "Int64":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                long valueField;
                                if (valueAttribute != null && long.TryParse(valueAttribute.Value, out valueField))
                                {
                                  info.SetValue(element, valueField);
                                }
                                break;
                              }
                              case "Single":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                float valueField;
                                if (valueAttribute != null && float.TryParse(valueAttribute.Value, out valueField))
                                {
                                  info.SetValue(element, valueField);
                                }
                                break;
                              }
                              case "String":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                string valueField;
                                if (valueAttribute != null)
                                {
                                  valueField = valueAttribute.Value;
                                  info.SetValue(element, valueField);
                                }
                                break;
                              }
                              case "Color":
                              {
                                XmlAttribute rAttribute = childNode.Attributes["r"];
                                XmlAttribute gAttribute = childNode.Attributes["g"];
                                XmlAttribute bAttribute = childNode.Attributes["b"];
                                XmlAttribute aAttribute = childNode.Attributes["a"];

                                // Starts from white, so a missing channel stays 1. A present
                                // channel that fails to parse becomes 0, because float.TryParse
                                // writes 0 on failure.
                                Color color = Color.white;
                                if (rAttribute != null)
                                {
                                  float.TryParse(rAttribute.Value, out color.r);
                                }
                                if (gAttribute != null)
                                {
                                  float.TryParse(gAttribute.Value, out color.g);
                                }
                                if (bAttribute != null)
                                {
                                  float.TryParse(bAttribute.Value, out color.b);
                                }
                                if (aAttribute != null)
                                {
                                  float.TryParse(aAttribute.Value, out color.a);
                                }
                                info.SetValue(element, color);
                                break;
                              }
                              case "Camera":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                if (valueAttribute != null)
                                {
                                  // Searches every loaded Camera, inactive ones included, and
                                  // takes the first whose name equals the stored value. With
                                  // duplicate names the first one returned wins, and no match
                                  // leaves the field unchanged.
                                  Camera[] milestoneSprites = Resources.FindObjectsOfTypeAll<Camera>();
                                  int index = CollectionExtensionMethods.FindIndex(milestoneSprites, 0, x => x.name.CompareTo(valueAttribute.Value) == 0 ? true : false);
                                  if (index != -1)
                                  {
                                    info.SetValue(element, milestoneSprites[index]);
                                  }
                                }
                                break;
                              }
                              case "Material":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                if (valueAttribute != null)
                                {
                                  // Materials are resolved the same way, so only a material loaded
                                  // at this moment can be found.
                                  Material[] milestoneMaterials = Resources.FindObjectsOfTypeAll<Material>();
                                  int index = CollectionExtensionMethods.FindIndex(milestoneMaterials, 0, x => x.name.CompareTo(valueAttribute.Value) == 0 ? true : false);
                                  if (index != -1)
                                  {
                                    info.SetValue(element, milestoneMaterials[index]);
                                  }
                                }

                                break;
                              }
                              case "Size":
                              {
                                XmlAttribute width = childNode.Attributes["width"];
                                XmlAttribute height = childNode.Attributes["height"];

                                // A missing dimension keeps the value from new Size(), while one
                                // that fails to parse is set to 0 by float.TryParse.
                                Size valueField = new Size();
                                if (width != null)
                                {
                                  float.TryParse(width.Value, out valueField.width);
                                }
                                if (height != null)
                                {
                                  float.TryParse(height.Value, out valueField.height);
                                }
                                info.SetValue(element, valueField);
                                break;
                              }
                              case "Rect":
                              {
                                XmlAttribute left = childNode.Attributes["left"];
                                XmlAttribute right = childNode.Attributes["right"];
                                XmlAttribute top = childNode.Attributes["top"];
                                XmlAttribute bottom = childNode.Attributes["bottom"];

                                float valueLeft = 0, valueRight = 0, valueTop = 0, valueBottom = 0;
                                if (left != null)
                                {
                                  float.TryParse(left.Value, out valueLeft);
                                }
                                if (right != null)
                                {
                                  float.TryParse(right.Value, out valueRight);
                                }
                                if (top != null)
                                {
                                  float.TryParse(top.Value, out valueTop);
                                }
                                if (bottom != null)
                                {
                                  float.TryParse(bottom.Value, out valueBottom);
                                }

                                // Rebuilds position and size from the edges. For example, left 10,
                                // right 110, top 5 and bottom 45 give Rect(10, 5, 100, 40).
                                info.SetValue(element, new Rect(valueLeft, valueTop, (valueRight - valueLeft), (valueBottom - valueTop)));
                                break;
                              }
                              case "RectOffset":
                              {
                                XmlAttribute left = childNode.Attributes["left"];
                                XmlAttribute right = childNode.Attributes["right"];
                                XmlAttribute top = childNode.Attributes["top"];
                                XmlAttribute bottom = childNode.Attributes["bottom"];

                                int valueLeft = 0, valueRight = 0, valueTop = 0, valueBottom = 0;
                                if (left != null)
                                {
                                  int.TryParse(left.Value, out valueLeft);
                                }
                                if (right != null)
                                {
                                  int.TryParse(right.Value, out valueRight);
                                }
                                if (top != null)
                                {
                                  int.TryParse(top.Value, out valueTop);
                                }
                                if (bottom != null)
                                {
                                  int.TryParse(bottom.Value, out valueBottom);
                                }

                                // The RectOffset constructor takes left, right, top and bottom in
                                // that order, matching the attributes that were read.
                                info.SetValue(element, new RectOffset(valueLeft, valueRight, valueTop, valueBottom));
                                break;
                              }
                              case "UIAtlas":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                if (valueAttribute != null)
                                {
                                  // Atlases, and font styles below, are matched by exact name
                                  // among all loaded objects of their type, as cameras are.
                                  UIAtlas[] atlases = Resources.FindObjectsOfTypeAll<UIAtlas>();
                                  int index = CollectionExtensionMethods.FindIndex(atlases, 0, x => x.name.CompareTo(valueAttribute.Value) == 0 ? true : false);
                                  if (index != -1)
                                  {
                                    info.SetValue(element, atlases[index]);
                                  }
                                }
                                break;
                              }
                              case "UIFontStyle":
                              {
                                XmlAttribute valueAttribute = childNode.Attributes["value"];
                                if (valueAttribute != null)
                                {
                                  UIFontStyle[] fonts = Resources.FindObjectsOfTypeAll<UIFontStyle>();
                                  int index = CollectionExtensionMethods.FindIndex(fonts, 0, x => x.name.CompareTo(valueAttribute.Value) == 0 ? true : false);
                                  if (index != -1)
                                  {
                                    info.SetValue(element, fonts[index]);
                                  }
                                }
                                break;
                              }
                              case "List`1":
                              {
                                switch (info.FieldType.GetGenericArguments()[0].Name)
                                {
                                  case "UIGridRow":
                                  {
                                    // Rows read here are appended to the grid's existing
                                    // RowDefinitions rather than replacing them.
                                    foreach (XmlNode rowNode in childNode.ChildNodes)
                                    {
                                      if (rowNode.Name == "RowDefinition")
                                      {
                                        XmlAttribute unitAttribute = rowNode.Attributes["unit"];
                                        XmlAttribute valueAttribute = rowNode.Attributes["value"];
                                        XmlAttribute minAttribute = rowNode.Attributes["min"];
                                        XmlAttribute maxAttribute = rowNode.Attributes["max"];

                                        UIGridRow rowDefinition = new UIGridRow();
                                        // Defaults for any missing attribute: unit Star, value 1,
                                        // min 0 and max positive infinity.
                                        UIGridUnitType unitType = UIGridUnitType.Star;
                                        float value = 1;
                                        float min = 0;
                                        float max = float.PositiveInfinity;

                                        if (unitAttribute != null)
                                        {
                                          // Enum.Parse throws on an unknown unit name. The
                                          // exception travels up to the public Deserialize, which
                                          // ends the whole load there.
                                          unitType = (UIGridUnitType)Enum.Parse(typeof(UIGridUnitType), unitAttribute.Value);
                                        }
                                        if (valueAttribute != null)
                                        {
                                          float.TryParse(valueAttribute.Value, out value);
                                        }
                                        if (minAttribute != null)
                                        {
                                          float.TryParse(minAttribute.Value, out min);
                                        }
                                        if (maxAttribute != null)
                                        {
                                          float.TryParse(maxAttribute.Value, out max);
                                        }
                                        rowDefinition.Height = new UIGridLength(value, unitType);
                                        rowDefinition.MinHeight = min;
                                        rowDefinition.MaxHeight = max;

                                        UIGrid uiGrid = element as UIGrid;
                                        uiGrid.RowDefinitions.Add(rowDefinition);
                                      }
                                    }
                                    break;
                                  }
                                  case "UIGridColumn":
                                  {
                                    // Columns use the same defaults and parsing as rows and are
                                    // appended to ColumnDefinitions.
                                    foreach (XmlNode colNode in childNode.ChildNodes)
                                    {
                                      if (colNode.Name == "ColumnDefinition")
                                      {
                                        XmlAttribute unitAttribute = colNode.Attributes["unit"];
                                        XmlAttribute valueAttribute = colNode.Attributes["value"];
                                        XmlAttribute minAttribute = colNode.Attributes["min"];
                                        XmlAttribute maxAttribute = colNode.Attributes["max"];

                                        UIGridColumn colDefinition = new UIGridColumn();
                                        UIGridUnitType unitType = UIGridUnitType.Star;
                                        float value = 1;
                                        float min = 0;
                                        float max = float.PositiveInfinity;

                                        if (unitAttribute != null)
                                        {
                                          unitType = (UIGridUnitType)Enum.Parse(typeof(UIGridUnitType), unitAttribute.Value);
                                        }
                                        if (valueAttribute != null)
                                        {
                                          float.TryParse(valueAttribute.Value, out value);
                                        }
                                        if (minAttribute != null)
                                        {
                                          float.TryParse(minAttribute.Value, out min);
                                        }
                                        if (maxAttribute != null)
                                        {
                                          float.TryParse(maxAttribute.Value, out max);
                                        }
                                        colDefinition.Width = new UIGridLength(value, unitType);
                                        colDefinition.MinWidth = min;
                                        colDefinition.MaxWidth = max;

                                        UIGrid uiGrid = element as UIGrid;
                                        uiGrid.ColumnDefinitions.Add(colDefinition);
                                      }
                                    }
                                    break;
                                  }
                                  case "UIElement":
                                  {
                                    // Only names are collected here. The child objects themselves
                                    // are built by the recursive call after this element is
                                    // finished.
                                    foreach (XmlNode colNode in childNode.ChildNodes)
                                    {
                                      if (colNode.Name == "Child")
                                      {
                                        XmlAttribute childNameAttribute = colNode.Attributes["name"];
                                        if (childNameAttribute != null)
                                        {
                                          children.Add(childNameAttribute.Value);
                                        }
                                      }
                                    }
                                    break;
                                  }
                                  default:
                                  {
                                    break;
                                  }
                                }
                                break;
                              }
                              default:
                              {
                                if (info.FieldType.IsEnum)
                                {
                                  XmlAttribute valueAttribute = childNode.Attributes["value"];
                                  if (valueAttribute != null)
                                  {
                                    // Enum.GetNames and Enum.GetValues come back in matching
                                    // order, so the index of an exact name picks its value.
                                    string[] enumNames = Enum.GetNames(info.FieldType);

                                    int index = CollectionExtensionMethods.FindIndex(enumNames, 0, x => x.CompareTo(valueAttribute.Value) == 0 ? true : false);
                                    if (index != -1)
                                    {
                                      info.SetValue(element, Enum.GetValues(info.FieldType).GetValue(index));
                                    }
                                    else
                                    {
                                      // Enum.Parse covers what the exact-name lookup misses, such
                                      // as a comma-separated flags combination or a numeric
                                      // string. A value it cannot parse is ignored and the field
                                      // keeps its default.
                                      try
                                      {
                                        info.SetValue(element, Enum.Parse(info.FieldType, valueAttribute.Value));
                                      }
                                      catch (ArgumentException)
                                      {
                                      }
                                    }
                                  }
                                }
                                break;
                              }
                            }
                          }
                        }
                      }
                      break;
                    }
                  }
                }
              }

              // Assigning transform.parent keeps the world position. The object, created at the
              // world origin, therefore ends up with local values that cancel out any parent
              // offset.
              uiEle.transform.parent = parent;

              // Builds this element's nested Elements under it before the reorder below, so every
              // child exists when the names are matched.
              Deserialize(xmlElement, uiEle.transform);

              if (children.Count > 0)
              {
                UIElement element = uiEle.GetComponent<UIElement>();
                if (element)
                {
                  UIPanel panel = element as UIPanel;
                  if (panel)
                  {
                    // Collects the UIElement children in their current transform order. Children
                    // without a UIElement are left out, so indices here count only UI elements.
                    List<UIElement> current = new List<UIElement>();

                    // Sure this is slow...
                    for (int i = 0; i < panel.transform.childCount; ++i)
                    {
                      UIElement childPanel = panel.transform.GetChild(i).GetComponent<UIElement>();
                      if (childPanel)
                      {
                        current.Add(childPanel);
                      }
                    }

                    // newOrder[k] holds the saved position of the k-th current child. For example,
                    // with transform children B, A and saved names A, B: A is found at 1 so
                    // newOrder[1] = 0, and B at 0 so newOrder[0] = 1, giving [1, 0].
                    int[] newOrder = new int[children.Count];
                    for (int i = 0; i < children.Count; ++i)
                    {
                      System.Predicate<UIElement> finder = (UIElement x) =>
                      {
                        if (x == null)
                        {
                          return false;
                        }

                        return x.gameObject.name.CompareTo(children[i]) == 0 ? true : false;
                      };
                      int index = current.FindIndex(finder);
                      // A saved name with no matching child changes nothing, and a current child
                      // with no saved name keeps the default 0 in newOrder.
                      if (index != -1)
                      {
                        newOrder[index] = i;
                        // Clearing the matched slot makes later searches skip it, so two children
                        // with the same name map to different positions; the predicate treats null
                        // as no match.
                        current[index] = null;
                      }
                    }

                    // ReOrderChildren receives the finished mapping. This step runs only for
                    // panels whose saved child list was not empty.
                    panel.ReOrderChildren(newOrder);
                  }
                }
              }
            }
          }
        }
        break;
      }
    }
  }
  #endregion Deserialization
}
