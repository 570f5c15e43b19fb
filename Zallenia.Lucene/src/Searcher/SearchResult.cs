/*
 * Pairs a command with a match confidence; equality and hashing use only Confidence, and CompareTo
 * reverses order so sorting puts the highest confidence first.
 */
using System;

namespace Zallenia.Lucene.Searcher
{
	public class SearchResult : IComparable<SearchResult>
	{
		public int Id { get; set; }
		public float Confidence { get; set; }
		public CommandBase Command { get; set; }
		public override int GetHashCode()
		{
			return (int)(Confidence * 1000);
		}
		public override bool Equals(object obj)
		{
			SearchResult result = obj as SearchResult;
			if (result == null) return false;

			return (result.Confidence == Confidence);
		}
		public int CompareTo(SearchResult result)
		{
			return result.Confidence.CompareTo(Confidence);
		}
	}
}
