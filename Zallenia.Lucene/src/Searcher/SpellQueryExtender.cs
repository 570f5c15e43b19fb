/*
 * Adds speller suggestions for the given language to every token of a query.
 */
using System.Collections.Generic;

using Zallenia.Morphology;

namespace Zallenia.Lucene.Searcher
{
	public static class SpellQueryExtender
	{
		public static void Extend(Query query, string language)
		{
			foreach (Query.Token token in query)
			{

				// Count is taken before the loop, so suggestions added here are not expanded
				// again.
				int tokenLength = token.Count;
				for (int i = 0; i < tokenLength; i++)
				{

					IEnumerable<string> variants = Speller.GetInstance(language).SuggestForWord(token[i]);
					foreach (string var in variants)
					{
						token.Extend(var);
					}
				}
			}
		}
	}
}
