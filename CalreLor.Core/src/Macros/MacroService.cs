/*
 * Keeps one compressed XML file of macros for each project view, named after the view, inside the
 * configured folder. Saving wipes that file and rewrites every given macro with the "Macro" tag.
 * Loading reads back only nodes that carry that tag. Both methods do their work synchronously and
 * return tasks that are already finished.
 */
using LorsaRa.Common.XML;
using LorsaRa.Common;
using CalreLor.Core.Project;
using System.Threading.Tasks;
using System.Linq;
using CalreLor.Core.Documents;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Data;
using System.IO;

namespace CalreLor.Core.Macros
{
    public class MacroService : IMacrosService
    {
		private string _folder;

		public MacroService(string folder)
		{
			_folder = folder;
		}

		public Task<ISceneNode<Vector2>[]> LoadMacros(ProjectView projectView)
		{
            if (!Directory.Exists(_folder))
            {
				Directory.CreateDirectory(_folder);
            }
			using (var dataSource = CreateDataSource(projectView))
			{
				// ToArray runs the query before the using block disposes the data source.
				return Task.FromResult(dataSource.Query<ISceneNode<Vector2>>().Where(n => object.Equals("Macro", n.Tag)).ToArray());
			}
		}

		public Task SaveMacros(ISceneNode<Vector2>[] macros, ProjectView projectView)
		{
			if (!Directory.Exists(_folder))
			{
				Directory.CreateDirectory(_folder);
			}
			// Deleting first makes the save replace earlier macros rather than add to them. The
			// folder is created above because File.Delete fails on a missing directory, though not
			// on a missing file.
			File.Delete(Path.Combine(_folder, $"{projectView}_macros.db"));
			using (var dataSource = CreateDataSource(projectView))
			{
				foreach (var macro in macros)
				{
					macro.Tag = "Macro";
					dataSource.Store(macro);
				}
			}
			
			return Task.CompletedTask;
		}

		private CompressedXmlDataSource CreateDataSource(ProjectView projectView)
		{
			var dataSource = new CompressedXmlDataSource()
			{
				FileName = Path.Combine(_folder, $"{projectView}_macros.db"),
				Reader =
				{
					Initializators =
					{
						DocumentFactory.InitReader
					}
				}
			};
			DocumentFactory.InitWriter(dataSource.Writer);
			return dataSource;
		}
	}
}
