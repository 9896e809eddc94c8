using System;
using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// A quality is the context (id, name, shortcut) that values of it are measured in.
	/// </summary>
	public interface IQuality : IContextWithShortcut<Guid>
	{
	}
}
