// Stand-in for the Conversive.Verbot5 chatbot engine, which no registry serves: a small working
// replacement with the members the add-in calls, written from those callers. Its knowledge base
// format (.vkb) is its own plain XML:
//   <KnowledgeBase>
//     <Rule>
//       <Input>my name is [name]</Input>   one or more patterns: * is any text, [var] captures it
//       <Output cmd="command">Hello, [name]!</Output>   reply text naming variables; cmd optional
//     </Rule>
//   </KnowledgeBase>
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Conversive.Verbot5
{
    public class Verbot5Engine
    {
        private readonly List<KeyValuePair<string, KnowledgeBase>> knowledgeBases = new List<KeyValuePair<string, KnowledgeBase>>();

        public KnowledgeBase LoadKnowledgeBase(TextReader reader)
        {
            return new KnowledgeBase(XDocument.Load(reader));
        }

        /// <summary>
        /// Registers the knowledge base under the item's file name; State.CurrentKBs names the ones
        /// that answer.
        /// </summary>
        public void AddKnowledgeBase(KnowledgeBase kb, KnowledgeBaseItem item)
        {
            knowledgeBases.Add(new KeyValuePair<string, KnowledgeBase>(item.Filename, kb));
        }

        /// <summary>
        /// The first rule, in the order of the knowledge bases and their rules, with a pattern that
        /// matches the whole input; its captures go into the state's variables. Null when none matches.
        /// </summary>
        public Reply GetReply(string input, State state)
        {
            string text = Regex.Replace(input ?? string.Empty, @"\s+", " ").Trim().TrimEnd('.', '!', '?', ' ');
            foreach (var kb in knowledgeBases.Where(pair => state.CurrentKBs.Contains(pair.Key)).Select(pair => pair.Value))
            {
                foreach (var rule in kb.Rules)
                {
                    var match = rule.Patterns.Select(pattern => pattern.Match(text)).FirstOrDefault(m => m.Success);
                    if (match == null)
                        continue;
                    foreach (var name in rule.Captures)
                        if (match.Groups[name].Success)
                            state.Vars[name] = match.Groups[name].Value;
                    var reply = Regex.Replace(rule.Output, @"\[(\w+)\]", m => Convert.ToString(state.Vars[m.Groups[1].Value]));
                    return new Reply { Text = reply, Cmd = rule.Command };
                }
            }
            return null;
        }
    }

    public class KnowledgeBase
    {
        internal readonly List<Rule> Rules;

        internal KnowledgeBase(XDocument document)
        {
            Rules = document.Root.Elements("Rule").Select(element => new Rule(element)).ToList();
        }
    }

    internal class Rule
    {
        public readonly List<Regex> Patterns;
        public readonly List<string> Captures = new List<string>();
        public readonly string Output;
        public readonly string Command;

        public Rule(XElement element)
        {
            Patterns = element.Elements("Input").Select(input => toRegex(input.Value.Trim())).ToList();
            var output = element.Element("Output");
            Output = output == null ? string.Empty : output.Value;
            Command = output == null ? null : (string)output.Attribute("cmd");
        }

        private Regex toRegex(string pattern)
        {
            var regex = Regex.Replace(Regex.Escape(pattern).Replace(@"\[", "[").Replace(@"\*", "*"), @"\[(\w+)]|\*", m =>
            {
                if (m.Value == "*")
                    return ".*?";
                Captures.Add(m.Groups[1].Value);
                return "(?<" + m.Groups[1].Value + ">.+?)";
            });
            return new Regex("^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }

    public class KnowledgeBaseItem
    {
        public string Fullpath { get; set; }
        public string Filename { get; set; }
    }

    public class Reply
    {
        public string Text { get; set; }
        public string Cmd { get; set; }
    }

    /// <summary>
    /// A conversation's state: the knowledge bases that answer and the variables, which read as
    /// null until set.
    /// </summary>
    public class State
    {
        public List<string> CurrentKBs { get; private set; }
        public Hashtable Vars { get; private set; }

        public State()
        {
            CurrentKBs = new List<string>();
            Vars = new Hashtable();
        }

        /// <summary>
        /// Reads variables saved by SaveVars (one "name TAB value" a line) over the current ones.
        /// </summary>
        public void LoadVars(string path)
        {
            foreach (var line in File.ReadAllLines(path))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                    Vars[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }

        public void SaveVars(string path)
        {
            File.WriteAllLines(path, Vars.Keys.Cast<object>().Select(key => key + "\t" + Vars[key]));
        }
    }
}
