/*
 * Fills the name-to-activator and name-to-parser tables that the XML loader uses to rebuild
 * physics objects from files. It also builds multi-culture contexts whose texts are resource keys
 * derived from a base name. Each table entry is keyed by a CLR type name string. Current types are
 * keyed through typeof(...).ToString(); older spellings are keyed by literal strings and map onto
 * the present types. Because each entry is assigned through the indexer, a later line with the
 * same key would replace an earlier one.
 */
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Physics.Flows;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Flows.Intervals;
using LorsaRa.Physics.Materials;
using LorsaRa.Common.Collections;
using System.Runtime.CompilerServices;
using LorsaRa.Physics.Materials.Intervals;
using LorsaRa.Common.Events;

namespace LorsaRa.Physics
{
  public static class Helper
  {
    #region XML
    /// <summary>
    /// Callers pass the file's format version plus the two tables to fill. Only the first entry
    /// depends on the version; all other entries are added whatever the version is. Keys must match
    /// the type names the reader finds in the file exactly, character for character.
    /// </summary>
    public static void AddXMLActivators(Int32 version, IDictionary<string, IObjectActivator> activators, IDictionary<string, IXmlParser> parsers)
    {
      // I. ... for older files
      if (version < 32)
      {
        // Files older than version 32 name this type under the Physics namespace, while the
        // activator comes from Common.Collections; the key is only added for those files.
        activators["LorsaRa.Physics.ResourceValue`1[System.String]"] = new Common.Collections.ResourceValue<String>.Activator();
      }

      // These keys spell the enums as nested types of Noises.Helper ('+' marks a nested type in
      // CLR names) but parse them as the Noises enums, so values stored under either spelling load
      // the same way.
      parsers["LorsaRa.Physics.Noises.Helper+WeightFilter"] = new EnumXMLParser(typeof(Noises.WeightFilter));
      parsers["LorsaRa.Physics.Noises.Helper+DirectionalFactor"] = new EnumXMLParser(typeof(Noises.DirectionalFactor));
      
      // II. ... for certain filetype versions
      // II.1. ... for proper abilities & versions 
      activators[typeof(Materials.Intervals.MaterialInterval).ToString()] = new Materials.Intervals.MaterialInterval.Activator();
      activators[typeof(Noises.Characteristics.Characteristic).ToString()] = new Noises.Characteristics.Characteristic.Activator();
      activators[typeof(Noises.NoiseData).ToString()] = new Noises.NoiseData.Activator();
      activators[typeof(Noises.Noise).ToString()] = new Noises.Noise.Activator();
      activators[typeof(Noises.AcousticData).ToString()] = new Noises.AcousticData.Activator();
      activators[typeof(Flows.Flow).ToString()] = new Flows.Flow.Activator();
      activators[typeof(Flows.Intervals.FlowInterval).ToString()] = new Flows.Intervals.FlowInterval.Activator();
      activators[typeof(Flows.Intervals.FlowInterval.MaterialContainment).ToString()] = new Flows.Intervals.FlowInterval.MaterialContainment.Activator();
      activators[typeof(Flows.Connections.FlowConnectionReactor).ToString()] = new Flows.Connections.FlowConnectionReactor.Activator();
      // Closed generic types get their own key per type argument, so each combination the files
      // use needs a separate entry.
      activators[typeof(PropertyValueContainment<Flow, Double>).ToString()] = new PropertyValueContainment<Flow, double>.Activator();
      activators[typeof(PropertyValueContainment<DynamicProperties, Double>).ToString()] = new PropertyValueContainment<DynamicProperties, double>.Activator();
      activators[typeof(Flows.Characteristics.Heating.Electric.FormulaCharacteristic).ToString()] = new Flows.Characteristics.Heating.Electric.FormulaCharacteristic.Activator();
      activators[typeof(Flows.Characteristics.Heating.Electric.GraphCharacteristic).ToString()] = new Flows.Characteristics.Heating.Electric.GraphCharacteristic.Activator();
      activators[typeof(Flows.Characteristics.Pressure.VolumeFlowDependantGraphCharacteristic).ToString()] = new Flows.Characteristics.Pressure.VolumeFlowDependantGraphCharacteristic.Activator();
      activators[typeof(Flows.Characteristics.Pressure.FlowSpeedDependantGraphCharacteristic).ToString()] = new Flows.Characteristics.Pressure.FlowSpeedDependantGraphCharacteristic.Activator();
      activators[typeof(Flows.Characteristics.Recuperation.GraphCharacteristic).ToString()] = new Flows.Characteristics.Recuperation.GraphCharacteristic.Activator();
      activators[typeof(Flows.Characteristics.HxDiagram.GraphHxDiagram).ToString()] = new Flows.Characteristics.HxDiagram.GraphHxDiagram.Activator();

      // These three calls register activators for NotifyChangeList over the given element types,
      // which is how the processor and containment lists are stored.
      Common.XML.Helper.AddNotifyChangeListActivator<Flows.Connections.IFlowProcessor>(activators);
      Common.XML.Helper.AddNotifyChangeListActivator<IContainment<Flow>>(activators);
      Common.XML.Helper.AddNotifyChangeListActivator<IContainment<DynamicProperties>>(activators);

      // II.2. ... for older filetype versions (backward compatibility)
      activators["LorsaRa.Common.Collections.NotifyChangeList`1[LorsaRa.Common.Containments.IContainment`1[LorsaRa.Physics.Materials.IMaterial]]"] = new NotifyChangeList<IContainment<DynamicProperties>>.Activator();
      activators["LorsaRa.Common.Containments.PropertyValueContainment`2[LorsaRa.Physics.Materials.IMaterial,System.Double]"] = new PropertyValueContainment<DynamicProperties, double>.Activator();
      // Files that name the class Material are loaded as DynamicProperties.
      activators["LorsaRa.Physics.Materials.Material"] = new DynamicProperties.Activator();
      activators["LorsaRa.Common.Containments.PropertyValueContainment`2[LorsaRa.Physics.Flows.IFlow,System.Double]"] = new PropertyValueContainment<Flow, double>.Activator();
      activators["LorsaRa.Common.Collections.NotifyChangeList`1[LorsaRa.Physics.Flows.IFlow]"] = new NotifyChangeList<Flow>.Activator();
      activators["LorsaRa.Common.Collections.NotifyChangeList`1[LorsaRa.Common.Containments.IContainment`1[LorsaRa.Physics.Flows.IFlow]]"] = new NotifyChangeList<IContainment<Flow>>.Activator();

      // Noise data sequences are stored as ordered lists, and noises by a Double-keyed dictionary;
      // both need their own generic activators.
      Common.XML.Helper.AddOrderedListActivator<Noises.NoiseData>(activators);
      Common.XML.Helper.AddNotifyChangeDictionaryActivator<Double, Noises.Noise>(activators);
    }

    public static void AddXMLSerializators(IWriter writer)
    {
    }
    #endregion

    #region Contexts
    /// <summary>
    /// The display text is a resource lookup keyed by the name plus "_Name"; for example, name
    /// "Flow" gives the key "Flow_Name".
    /// </summary>
    public static Common.Contexts.MultiCultureContext<T> Context<T>(T id, string name)
    {
      return new Common.Contexts.MultiCultureContext<T>(id, new ResourceValue<string>(name + "_Name"));
    }

    /// <summary>
    /// Same as Context, plus a second resource key for the shortcut; for example, name "Flow" gives
    /// "Flow_Name" and "Flow_Shortcut".
    /// </summary>
    public static Common.Contexts.MultiCultureContextWithShortcut<T> ContextWithShortcut<T>(T id, string name)
    {
      return new Common.Contexts.MultiCultureContextWithShortcut<T>(id, new ResourceValue<string>(name + "_Name"), new ResourceValue<string>(name + "_Shortcut"));
    }
    #endregion
  }
}
