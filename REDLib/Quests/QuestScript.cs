/*
 * Turns a quest script's text into lines of words for QuestScriptParser, dropping blank and
 * comment lines.
 */
using System;
using REDLib.Collections;

namespace REDLib.Quests
{
    /// <summary>One of a quest's scripts split into lines of words, run for one quest instance.</summary>
    public class QuestScript
    {
        private static readonly char[] Separators = { ' ', '\t' };

        public QuestInstance Quest { get; }
        public FastList<string[]> Lines { get; } = new FastList<string[]>();

        public QuestScript(QuestInstance quest, string script)
        {
            Quest = quest;
            // A null or empty script leaves Lines empty, so the parser's first Read answers NONE.
            if (string.IsNullOrEmpty(script))
                return;

            foreach (var raw in script.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("//"))
                    continue;

                // A line such as "GOTO   :END" becomes the two words GOTO and :END, since runs of
                // spaces and tabs are dropped.
                Lines.Add(line.Split(Separators, StringSplitOptions.RemoveEmptyEntries));
            }
        }
    }
}
