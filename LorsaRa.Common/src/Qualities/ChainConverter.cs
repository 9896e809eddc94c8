/*
 * Composes direct converters into a single converter along a path of qualities from a source to a
 * target. Create takes the shortest path of two or more links found by the recursive GetChains
 * search and wraps it, or returns null when none exists. Conversion feeds the value through every
 * link, first to last or in reverse. The composite counts as bidirectional only when all of its
 * links are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorsaRa.Common.Qualities
{
	public class ChainConverter<T> : DirectConverter<T>
	{
		/// <summary>
		/// Ordered links, where each link's Target equals the next link's Source, as GetChains
		/// builds them.
		/// </summary>
		private IDirectConverter<T>[] _chain;

		private ChainConverter(params IDirectConverter<T>[] chain)
			: base(chain[0].Source, chain.Last().Target, false)
		{
			ValidationHelper.ValidateNonNullArgument(chain, nameof(chain));
			ValidationHelper.ValidateArgument(chain.Length, 2, ComparisonOperators.GreaterOrEqual, nameof(chain) + ".Length");
			_chain = chain;
			Register();
		}

		public static ChainConverter<T> Create(IQuality source, IQuality target, IEnumerable<IDirectConverter<T>> converters)
		{
			var chain = GetChain(source, target, converters);
			if (chain == null) return null;
			return new ChainConverter<T>(chain);
		}

		/// <summary>
		/// Single-link results are skipped, so a pair joined by one converter gives null here.
		/// Among longer chains only a strictly shorter length replaces res, so the first shortest
		/// one wins.
		/// </summary>
		public static IDirectConverter<T>[] GetChain(IQuality source, IQuality target, IEnumerable<IDirectConverter<T>> converters)
		{
			var chains = GetChains(source, target, converters);
			IDirectConverter<T>[] res = null;
			int minLength = int.MaxValue, length;
			foreach (var chain in chains)
			{
				length = chain.Length;
				if (length >= 2 && length < minLength)
				{
					minLength = length;
					res = chain;
				}
			}

			return res;
		}

		public IEnumerable<IDirectConverter<T>> Chain => _chain;

		public override bool Bidirectional => _chain.All(c => c.Bidirectional);

		public override string ToString()
		{
			string sep = Bidirectional ? " <-> " : " -> ";
			StringBuilder sb = new StringBuilder();
			for (var i = 0; i < _chain.Length; i++)
			{
				if (i == 0) sb.Append(_chain[i].Source);
				else
				{
					sb.Append(sep);
					sb.Append(_chain[i].Target);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// In reverse the links run last to first, each with direct false, so links A-&gt;B,
		/// B-&gt;C run as B-&gt;C first and then A-&gt;B.
		/// </summary>
		protected override T DoConvert(T value, bool direct)
		{
			var chain = direct ? _chain : Enumerable.Reverse(_chain);
			return chain.Aggregate(value, (v, c) => c.Convert(v, direct));
		}

		private static IEnumerable<IDirectConverter<T>[]> GetChains(IQuality source, IQuality target, IEnumerable<IDirectConverter<T>> converters)
		{
			return GetChains(source, target, converters, new HashSet<IQuality>());
		}

		private static IEnumerable<IDirectConverter<T>[]> GetChains(IQuality source, IQuality target, IEnumerable<IDirectConverter<T>> converters, HashSet<IQuality> path)
		{
			// path is copied on each call so sibling branches keep separate visit sets. Adding
			// both ends stops the search from routing back through them.
			path = new HashSet<IQuality>(path) { source, target };
			var sourceConverters = GetConvertersFrom(source, true, converters).ToArray();
			var targetConverters = GetConvertersFrom(target, false, converters).ToArray();

			foreach (var sourceConverter in sourceConverters)
			{
				// A one-link or two-link match ends the whole enumeration via yield break.
				if (sourceConverter.Target.Equals(target))
				{
					yield return new[] { sourceConverter };
					yield break;
				}

				foreach (var targetConv in targetConverters)
				{
					if (targetConv.Source.Equals(source))
					{
						yield return new[] { targetConv };
						yield break;
					}

					if (sourceConverter.Target.Equals(targetConv.Source))
					{
						yield return new[] { sourceConverter, targetConv };
						yield break;
					}

					// Skipping qualities already on the path keeps the recursion from cycling.
					if (path.Contains(sourceConverter.Target) || path.Contains(targetConv.Source)) continue;

					// find chain through sourceConverter.Target and targetConv.Source quality
					var convertersChain = GetChains(sourceConverter.Target, targetConv.Source, converters, path).OrderBy(c => c.Length).FirstOrDefault() ?? new IDirectConverter<T>[0];

					// With links A->B, B->C, C->D searched from A to D, the inner search from B to
					// C gives [B->C], so the chain is [A->B, B->C, C->D]. An empty inner result
					// yields nothing.
					var length = convertersChain.Length;
					if (length > 0)
					{
						length += 2;
						var chain = new IDirectConverter<T>[length];
						chain[0] = sourceConverter;
						convertersChain.CopyTo(chain, 1);
						chain[length - 1] = targetConv;
						yield return chain;
					}
				}
			}
		}

		/// <summary>
		/// With direct true, gives the converters leaving quality plus the bidirectional ones
		/// arriving at it, wrapped in ReverseConverter. With direct false, gives every converter
		/// arriving at quality.
		/// </summary>
		private static IEnumerable<IDirectConverter<T>> GetConvertersFrom(IQuality quality, bool direct, IEnumerable<IDirectConverter<T>> converters)
		{
			var res = converters.Where(c => (c.Bidirectional || !direct) && c.Target.Equals(quality));
			if (direct)
			{
				res = converters.Where(c => c.Source.Equals(quality)).Concat(res.Select(c => new ReverseConverter<T>(c)));
			}
			
			return res;
		}
	}
}
