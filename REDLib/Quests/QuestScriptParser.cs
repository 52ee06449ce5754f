using System;
using REDLib.Collections;
using REDLib.Debugging;

namespace REDLib.Quests
{
    /// <summary>Steps through a quest script line by line: Read moves to the next line, the Get methods read its words (0 = the command).</summary>
    public class QuestScriptParser
    {
        private int Position = -1;

        public QuestScript Script { get; }
        public FastDictionary<QuestScriptVariable, int> Variables { get; } = new FastDictionary<QuestScriptVariable, int>();
        public bool HasRows => Position + 1 < Script.Lines.Count;

        private ushort QuestID => Script.Quest?.Quest?.ID ?? 0;

        public QuestScriptParser(QuestScript script)
        {
            Script = script;
        }

        /// <summary>Moves to the next line and answers its command; NONE when no line is left. Unknown commands are skipped.</summary>
        public QuestScriptCommand Read()
        {
            while (Position + 1 < Script.Lines.Count)
            {
                Position++;
                var word = GetString(0);
                if (word.StartsWith(":"))
                    return QuestScriptCommand.LABEL;

                if (!char.IsDigit(word[0]) && Enum.TryParse(word, true, out QuestScriptCommand command) &&
                    Enum.IsDefined(typeof(QuestScriptCommand), command) && command != QuestScriptCommand.NONE &&
                    command != QuestScriptCommand.LABEL)
                    return command;

                Log.Warn($"Quest {QuestID}: unknown script command '{word}' skipped");
            }

            Position = Script.Lines.Count;
            return QuestScriptCommand.NONE;
        }

        public string GetString(int index)
        {
            var line = Script.Lines[Position];
            return line != null && index >= 0 && index < line.Length ? line[index] : string.Empty;
        }

        /// <summary>A word as a number; a variable name (RESULT, NUM1 ...) gives the variable's value.</summary>
        public int GetInt32(int index)
        {
            var word = GetString(index);
            if (int.TryParse(word, out var value))
                return value;

            if (Enum.TryParse($"QSV_{word}", true, out QuestScriptVariable variable) && Variables.TryGetValue(variable, out value))
                return value;

            Log.Warn($"Quest {QuestID}: '{word}' is not a number");
            return 0;
        }

        public ushort GetUInt16(int index) => (ushort)GetInt32(index);

        public byte GetByte(int index) => (byte)GetInt32(index);

        /// <summary>Who speaks a caption: a number, or NPC (0) / PC (1).</summary>
        public byte GetTalkerType(int index)
        {
            var word = GetString(index);
            if (byte.TryParse(word, out var talker))
                return talker;

            switch (word.ToUpperInvariant())
            {
                case "":
                case "NPC":
                    return 0;
                case "PC":
                case "PLAYER":
                    return 1;
            }

            Log.Warn($"Quest {QuestID}: unknown talker '{word}'");
            return 0;
        }

        /// <summary>
        /// The value of a variable. A literal number stands in a variable's place as QSV_NUM1 with the number given
        /// (anything but -1); false when the variable has no value yet.
        /// </summary>
        public bool GetVariableValue(QuestScriptVariable variable, out int value, int literal = -1)
        {
            if (literal != -1 || variable == QuestScriptVariable.QSV_NUM1 && !Variables.ContainsKey(variable))
            {
                value = literal;
                return true;
            }

            if (Variables.TryGetValue(variable, out value))
                return true;

            Log.Warn($"Quest {QuestID}: script variable {variable} has no value");
            return false;
        }
    }
}
