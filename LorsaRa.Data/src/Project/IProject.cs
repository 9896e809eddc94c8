/*
 * Describes a project with a multi-culture name and description, dynamic and available properties,
 * supplier and customer subjects, and a date.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Data.Project
{
    public interface IProject:IMultiCultureNameDescription, IHaveDynamicProperties, IHaveAvailableProperties
    {
        Subject Supplier { get; }
        Subject Customer { get; }
        DateTime Date { get; }
    }
}
