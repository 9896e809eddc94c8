/*
 * Declares reading templates from a definition file and getting a local file for one template.
 */
using System;
using System.Threading.Tasks;

namespace CalreLor.Core.Project.Templates
{
public interface IProjectTemplatesService
{
    Task<Uri> EnsureTemplateFile(IProjectTemplate projectTemplate);
    Task<IProjectTemplate[]> GetTemplates(Uri templatesDefinitionFile);
}
}
