/*
 * Value-type implementation of IProjectTemplate with settable group, description and URI.
 */
using System;
using LorsaRa.Data;

namespace CalreLor.Core.Project.Templates
{
public struct ProjectTemplate : IProjectTemplate
{
    public Group Group { get; set; }
    public string Description { get; set; }
    public Uri Uri { get; set; }
}
}
