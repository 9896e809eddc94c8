/*
 * Finds project templates listed in an XML definition file and supplies a chosen template as a
 * local file. Remote files are first downloaded into the temp folder while a progress view is
 * shown; failures are logged and give null. Parsing recurses through group elements, building a
 * Group tree. Each template element becomes an IProjectTemplate from the service provider, tied to
 * its enclosing group.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Data;
using LorsaRa.UI.WPF;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

namespace CalreLor.Core.Project.Templates
{
public class ProjectTemplatesService : IProjectTemplatesService
{
    #region Public Methods

    public async Task<Uri> EnsureTemplateFile(IProjectTemplate projectTemplate)
	{
		Uri uri = projectTemplate?.Uri;
		uri.ValidateNonNullArgument("projectTemplate.Uri");

		// File URIs are returned unchanged; others are downloaded to a temp file named by the
		// current tick count with the source's extension.
		if (uri.IsFile)
			return uri;

		string srcExt = Path.GetExtension(uri.OriginalString);
		string target = Path.Combine(Path.GetTempPath(), DateTime.Now.Ticks.ToString());
		target = Path.ChangeExtension(target, srcExt);

		bool success = await DownloadFile(uri, target, ResourceValue<string>.GetValue("DownloadingProjectTemplate"));
		if (!success)
			return null;

		return new Uri(target);
	}

	public async Task<IProjectTemplate[]> GetTemplates(Uri templatesDefinitionFile)
	{
		templatesDefinitionFile.ValidateNonNullArgument(nameof(templatesDefinitionFile));

		string localSource = templatesDefinitionFile.LocalPath;
		if (IsRemoteFile(templatesDefinitionFile.HostNameType))
		{
			localSource = Path.GetTempFileName();
			if (!await DownloadFile(templatesDefinitionFile, localSource, ResourceValue<string>.GetValue("DownloadingProjectTemplate")))
			{
				return null;
			}
		}

		return await ParseFile(localSource);
	}

	/// <summary>
	/// Dns, IPv4 and IPv6 come from Dns onward in UriHostNameType, so they count as remote, while
	/// Unknown and Basic do not.
	/// </summary>
	public static bool IsRemoteFile(UriHostNameType fileHostNameType)
	{
		return fileHostNameType >= UriHostNameType.Dns;
	}

	/// <summary>
	/// Returns null, not an empty array, for an empty path, a missing file, a read exception or a
	/// file without templates.
	/// </summary>
	public static Task<IProjectTemplate[]> ParseFile(string source)
	{
		if (string.IsNullOrEmpty(source))
			return CompletedTask();

		if (!File.Exists(source))
			return CompletedTask();

		return source.ProcessAsync<IProjectTemplate[],string>(s =>
		{
			object parentElo = null;
			List<IProjectTemplate> templates = new ();
			try
			{
				using (XmlTextReader reader = new XmlTextReader(s))
				{
					reader.XmlResolver = null;
					// Parse's result is ignored at top level, so reading runs to the end of the
					// file.
					while (reader.Read())
					{
						Parse(reader, templates, ref parentElo, null);
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.Instance.AddException(ex);
				return null;
			}

			if (templates.Count > 0)
				return templates.ToArray();

			return null;
		});

		Task<IProjectTemplate[]> CompletedTask()
		{
			return Task.FromResult((IProjectTemplate[]) null);
		}
	}
    #endregion

    #region Private Methods

    /// <summary>
    /// Returns true once the file is written; a cancelled request returns false unlogged, other
    /// errors are logged and return false.
    /// </summary>
    private static async Task<bool> DownloadFile(Uri remoteSource, string localTarget, string title)
	{
		try
		{
			using (WebClient webClient = new())
			{
				webClient.DownloadFileCompleted += OnFileDownloadCompleted;

				DownloadProgressViewModel progress = new()
				{
					WebClient = webClient,
					Model = title
				};

				NavigationService.Current.NavigateTo(progress, false);
				await webClient.DownloadFileTaskAsync(remoteSource, localTarget);
			}

			return true;
		}
		catch (WebException wex)
		{
			if (wex.Status != WebExceptionStatus.RequestCanceled)
			{
				ApplicationLog.Instance.AddException(wex);
			}

			return false;
		}
		catch (Exception ex)
		{
			ApplicationLog.Instance.AddException(ex);
			return false;
		}
	}

	/// <summary>
	/// Detaches itself, disposes the client and shows a message box for errors other than
	/// cancellation.
	/// </summary>
	private static void OnFileDownloadCompleted(object sender, AsyncCompletedEventArgs e)
	{
		(sender as WebClient).DownloadFileCompleted -= OnFileDownloadCompleted;
		(sender as WebClient).Dispose();

		if (e.Error != null && !e.Cancelled)
		{
			NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("DownloadingFailed"));
		}
	}

	/// <summary>
	/// Returns false only for the end element named parentNodeName, which stops the enclosing group
	/// loop; template and group elements are parsed, other nodes skipped.
	/// </summary>
	private static bool Parse(XmlTextReader reader, List<IProjectTemplate> target, ref object parent, string parentNodeName)
	{
		if (reader.NodeType == XmlNodeType.EndElement)
		{
			if (!string.IsNullOrEmpty(parentNodeName) &&
				string.Equals(reader.Name, parentNodeName))
			{
				return false;
			}

			return true;
		}

		string nodeName = reader.Name;
		if (nodeName == "template")
		{
			IProjectTemplate template = ParseTemplate(reader, parent as Group);
			if (template != null)
			{
				target.Add(template);	
			}	
		}
		else if (nodeName == "group")
		{
			ParseGroup(reader, target, parent);
		}

		return true;
	}

	/// <summary>
	/// Parses children with the new group as parent until its end tag. Nested groups consume their
	/// own end tags, so in &lt;group name="A"&gt;&lt;group
	/// name="B"/&gt;&lt;template/&gt;&lt;/group&gt; the template lands in A.
	/// </summary>
	private static void ParseGroup(XmlTextReader reader, List<IProjectTemplate> target, object parent)
	{
		IMultiCulture<string> caption = new InvariantValue<string> (reader.GetAttribute("name"));
		Group grp = new Group(caption, null);
		object currentParent = grp;

		if (parent is Group)
		{
			((Group)parent).Children.Add(grp);
		}

		// A self-closing group has no children and no end tag.
		if (reader.IsEmptyElement)
			return;

		while(reader.Read())
		{
			if (!Parse(reader, target, ref currentParent, "group"))
				break;
		}

		ReadUntilEndOfElement(reader, "group");
	}

	/// <summary>
	/// Yields null when no IProjectTemplate is registered, and Parse then adds nothing. The URI
	/// comes from the name attribute and stays unset unless it parses as absolute.
	/// </summary>
	private static IProjectTemplate ParseTemplate(XmlTextReader reader, Group group)
	{
		string description = reader.GetAttribute("description");
		string uriStr = reader.GetAttribute("name");

		IProjectTemplate template = CalreLorInitialization.Instance.ServiceProvider.GetService<IProjectTemplate>();
		if (template != null)
		{
			template.Description = description;
			template.Group = group;

			if (Uri.TryCreate(uriStr, UriKind.Absolute, out Uri uri))
			{
				template.Uri = uri;
			}
		}

		return template;
	}

	private static void ReadUntilEndOfElement(XmlTextReader reader, string elementName)
	{
		if (reader.NodeType == XmlNodeType.EndElement)
			return;

		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.EndElement &&
				string.Equals(reader.Name, elementName))
			{
				break;
			}
		}
	}
    #endregion
}
}
