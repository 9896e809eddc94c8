using System;

namespace LorsaRa.Common.Qualities
{
	public interface IQuality : IId<Guid>, IName
	{
		string Shortcut { get; }
	}
}
