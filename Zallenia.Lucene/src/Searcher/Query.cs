/*
 * Turns free text into an OR-grouped query string. The constructor blanks every character that is
 * not a letter or digit, splits the result into words, and wraps each in a Token whose first entry
 * is the word itself, so SpellQueryExtender can add alternatives. Compile renders each token as a
 * group such as (file OR files), joined by spaces. CompileNoSource leaves out each original word.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

using Zallenia.Morphology;

namespace Zallenia.Lucene.Searcher
{
	public class Query : IEnumerable<Query.Token>
	{
		private string source;

		public Query(string query)
		{
			source = query;

			IEnumerable<string> strTokens = SimpleTokenizer.DivideToWords(removeIllegalChars(query));
			foreach (string strToken in strTokens)
			{
				tokens.Add(new Token(strToken));
			}
		}

		public string Compile()
		{
			IEnumerable<string> compiledTokens = tokens.Select(token => token.Compile());
			return String.Join(" ", compiledTokens);
		}
		public List<string> CompileWithoutJoining()
		{
			IEnumerable<string> compiledTokens = tokens.Select(token => token.Compile());
			return compiledTokens.ToList();
		}
		public string CompileNoSource()
		{
			IEnumerable<string> compiledTokens = tokens.Select(token => token.CompileNoSource());
			return String.Join(" ", compiledTokens);
		}

		/// <summary>
		/// Removes/composes illegal chars in str
		/// <param name="str">Input string</param>
		/// </summary>
		/// <returns>Clean string</returns>
		private static string removeIllegalChars(string str)
		{
			StringBuilder strBuilder = new StringBuilder(str);
			for (int i = 0; i < strBuilder.Length; i++)
			{
				// str and the builder have the same length, so indices line up: "save-as?" becomes
				// "save as ".
				if (!Char.IsLetterOrDigit(str[i]))
				{
					strBuilder[i] = ' ';
				}
			}

			return strBuilder.ToString();
		}


		private List<Token> tokens = new List<Token>();

		public string Source
		{
			get { return source; }
		}
		public int Count
		{
			get { return tokens.Count; }
		}
		public Token this[int index]
		{
			get { return tokens[index]; }
		}
		public IEnumerator<Token> GetEnumerator()
		{
			return tokens.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public class Token : IEnumerable<string>
		{
			private string source;

			public Token(string token)
			{
				source = token;
				subTokens.Add(token);
			}

			/// <summary>
			/// Duplicates are ignored, so each alternative appears once.
			/// </summary>
			public void Extend(string subToken)
			{
				if (!subTokens.Contains(subToken)) subTokens.Add(subToken);
			}

			public string Source
			{
				get { return source; }
			}

			private List<string> subTokens = new List<string>();

			public string Compile()
			{
				string joinedTokens = String.Join(" OR ", subTokens);
				return String.Format("({0})", joinedTokens);
			}
			/// <summary>
			/// Skips the original word and adds no parentheses; a token without alternatives yields
			/// an empty string that still takes a slot in the joined output.
			/// </summary>
			public string CompileNoSource()
			{
				return String.Join(" OR ", subTokens.Skip(1));
			}

			public int Count
			{
				get { return subTokens.Count; }
			}
			public string this[int index]
			{
				get { return subTokens[index]; }
			}
			public IEnumerator<string> GetEnumerator()
			{
				return subTokens.GetEnumerator();
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}
	}
}
