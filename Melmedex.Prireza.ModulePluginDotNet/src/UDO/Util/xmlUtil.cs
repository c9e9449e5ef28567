/*
 * Turns XML text into property lists and probe parameter lists. GetPropListFromXML and
 * GetUDSParamFromXml load the text into an XmlDocument, find the expected root element, and pass
 * nodes to GetPropListFromXMLNode and ProbeCollectionFromXMLNode, which walk the child elements.
 * Parse errors are logged through AddErrorMessage instead of being thrown, so callers get null
 * results rather than exceptions.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Q3D = Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop;
using CIO = Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.Util
{
  public class xmlUtil
  {
    public static Common.API.PropList GetPropListFromXML(System.String propListXML)
    {
      Common.API.PropList propList = null;
      try
      {
        XmlDocument doc = new XmlDocument();
        // A null resolver keeps LoadXml from fetching external resources such as DTDs referenced
        // by the input.
        doc.XmlResolver = null;
        doc.LoadXml(propListXML);

        // On a document, this path matches only a root element named PropList; any other root
        // leaves the result null and logs nothing.
        XmlNode plNode = doc.SelectSingleNode("PropList");
        if (plNode != null)
        {
          propList = GetPropListFromXMLNode(plNode);
        }
      }
      catch (System.Exception ex)
      {
        Q3D.AddErrorMessage(ex, "While reading XML for PropList");
      }
      return propList;
    }

    public static Common.API.PropList GetPropListFromXMLNode(XmlNode node)
    {
      Common.API.PropList resultPropList = null;

      if (node == null)
      {
        Q3D.LogError("No main node when reading XML for PropList");
        return resultPropList;
      }

      try
      {
        // The list is created before the loop, so a PropList with no Property children gives an
        // empty list, not null.
        resultPropList = new Common.API.PropList();
        foreach (XmlNode propNode in node.SelectNodes("Property"))
        {
          // A Property missing Name, Description or PropertyType makes SelectSingleNode return
          // null; the resulting exception reaches the catch below and discards the whole list.
          System.String name = propNode.SelectSingleNode("Name").InnerText;
          System.String desc = propNode.SelectSingleNode("Description").InnerText;
          // PropertyType is read as an integer and cast to the enum; a value matching none of the
          // cases below is skipped silently by the switch.
          Common.API.Constants.EPropType pt = (Common.API.Constants.EPropType)int.Parse(propNode.SelectSingleNode("PropertyType").InnerText);
          switch (pt)
          {
            case Common.API.Constants.EPropType.PT_TEXT:
              resultPropList.AddTextProperty(name, propNode.SelectSingleNode("Text").InnerText).Description = desc;
              break;
            case Common.API.Constants.EPropType.PT_NUMBER:
              // Value is parsed with the invariant culture, so "2.50" reads as 2.5 whatever the
              // machine's locale is.
              resultPropList.AddNumberProperty(name,
                double.Parse(propNode.SelectSingleNode("Value").InnerText, System.Globalization.CultureInfo.InvariantCulture),
                propNode.SelectSingleNode("Units").InnerText).Description = desc;
              break;
            case Common.API.Constants.EPropType.PT_MENU:

              System.Collections.Generic.List<System.String> choices = new System.Collections.Generic.List<System.String>();
              // Options are collected in document order, and that order is the order passed to
              // AddMenuProperty.
              foreach (XmlNode choice in propNode.SelectNodes("OptionList/Option"))

              {
                choices.Add(choice.InnerText);
              }
              Common.API.Interfaces.IMenuProperty prop = resultPropList.AddMenuProperty(name, choices);
              prop.Description = desc;
              // The selection is set only after the menu has been built from the choices.
              prop.MenuSelection = int.Parse(propNode.SelectSingleNode("Choice").InnerText);
              break;
          }
        }

      }
      catch (System.Exception ex)
      {
        Q3D.AddErrorMessage(ex, "While reading XML for PropList");
        // Any failure on one property drops the list built so far, so callers never receive a
        // partial list.
        resultPropList = null;
      }

      return resultPropList;
    }

    /// <summary>
    /// extracts the UDSParams from the XML
    /// </summary>
    /// <param name="xmlStr"></param>
    /// <param name="udsParamList"></param>
    /// <param name="propList"></param>
    public static void GetUDSParamFromXml(System.String xmlStr, out List<UDO.API.Data.UDSProbeParams> udsParamList, out Common.API.PropList propList)
    {
      // Both outputs are cleared first, so every early return and every failure leaves them null.
      udsParamList = null;
      propList = null;

      if (xmlStr == null)
      {
        return;
      }

      if (xmlStr.Length == 0)
      {
        return;
      }

      try
      {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xmlStr);

        XmlNode udsParamNode = doc.SelectSingleNode("UDSParams");
        if (udsParamNode != null)
        {
          // ProbeCollectionFromXMLNode catches its own errors, so a bad probe collection still
          // lets the PropList below be read.
          xmlUtil.ProbeCollectionFromXMLNode(udsParamNode, out udsParamList);
          // now get the proeprty list from the same node hierarchy
          XmlNode plNode = udsParamNode.SelectSingleNode("PropList");
          if (plNode != null)
          {
            propList = xmlUtil.GetPropListFromXMLNode(plNode);
          }
        }
      }
      catch (System.Exception ex)
      {
        Q3D.AddErrorMessage(ex, "While reading XML for PropList");
      }
    }

    /// <summary>
    /// Extracts the xmlString into UDSProbeParams list
    /// </summary>
    /// <param name="xmlStr"></param>
    /// <param name="outList"></param>
    public static void ProbeCollectionFromXML(System.String xmlStr, out List<UDO.API.Data.UDSProbeParams> outList)
    {
      outList = null;
      if (xmlStr == null)
      {
        return;
      }

      if (xmlStr.Length == 0)
      {
        return;
      }

      try
      {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xmlStr);
        // The document itself is passed, so UDSProbeCollection must be the root element here,
        // while GetUDSParamFromXml expects it under UDSParams.
        ProbeCollectionFromXMLNode(doc, out outList);
      }
      catch (System.Exception ex)
      {
        Q3D.AddErrorMessage(ex, "While reading XML for PropList");
      }
    }


    private static void ProbeCollectionFromXMLNode(XmlNode node, out List<UDO.API.Data.UDSProbeParams> outList)
    {
      outList = null;
      if (node == null)
      {
        return;
      }

      try
      {
        // A missing collection leaves outList null, while an empty collection gives an empty list.
        XmlNode probeCollectionNode = node.SelectSingleNode("UDSProbeCollection");

        if (probeCollectionNode != null)
        {
          outList = new List<UDO.API.Data.UDSProbeParams>();
          foreach (XmlNode probeNode in probeCollectionNode.SelectNodes("UDSProbeParam"))
          {
            // ReportTypeName and ComponentExpression are optional and default to empty strings;
            // Name, Description and ParamType are required and throw if absent.
            System.String reportTypeName = "";
            System.String componentExpr = "";

            System.String probeName = probeNode.SelectSingleNode("Name").InnerText;
            System.String probeDescription = probeNode.SelectSingleNode("Description").InnerText;
            System.String probeType = probeNode.SelectSingleNode("ParamType").InnerText;

            XmlNode nameNode = probeNode.SelectSingleNode("ReportTypeName");
            if (nameNode != null)
            {
              reportTypeName = nameNode.InnerText;
            }
            nameNode = probeNode.SelectSingleNode("ComponentExpression");
            if (nameNode != null)
            {
              componentExpr = nameNode.InnerText;
            }
            UDO.API.Data.UDSProbeParams newUdsProbeParam =
              new UDO.API.Data.UDSProbeParams(probeName, probeDescription, probeType, reportTypeName, componentExpr);
            outList.Add(newUdsProbeParam);
          }
        }
      }
      catch (System.Exception ex)
      {
        outList = null; // no partly read list
        Q3D.AddErrorMessage(ex, "While reading XML for ProbeCollection");
      }
    }
  }
}
