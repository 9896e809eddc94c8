/*
 * Describes a project template by its group, description and location URI.
 */
using System;
using LorsaRa.Data;

namespace CalreLor.Core.Project.Templates
{
public interface IProjectTemplate
{
    Group Group { get; set; }
    string Description { get; set; }
    Uri Uri { get; set; }
}
}
