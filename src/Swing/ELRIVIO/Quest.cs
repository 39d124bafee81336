/*
 * Defines a quest asset and its runtime object. QuestBuilder is the editable asset holding a path
 * string, a duration in game hours and a weight, and Build wraps it in a Quest that copies the
 * asset's name, path and duration. A Quest can also be made straight from a Path, taking its name
 * from the path head. Quests carry an enable flag and an optional source quest, and serve as their
 * own entry-point data when drawn.
 */
using Ink.Runtime;
using System;
using UnityEngine;

namespace Swing.ELRIVIO
{
    [Serializable]
    [CreateAssetMenu(fileName = "Quest", menuName = "ELRIVIO/Decks/Quest", order = 1)]
    public class QuestBuilder : Builder<Quest>
    {
        public string path;
        [Tooltip("Duration in game hours")] public float duration = 1;

        public float weight = 1;

        public override Quest Build()
        {
            return new Quest(this);
        }
    }

    public class Quest : UniqueObject<Quest>, EntryPointData
    {
        string name;
        QuestBuilder builder;
        Path chapterPath = null;

        public float duration = 1;
        bool disabled = false;
        Quest sourceQuest = null;

        public Quest(QuestBuilder _builder)
        {
            builder = _builder;
            name = builder.name;
            path = new Path(builder.path);
            duration = builder.duration;
        }

        public Quest(Path _path, float _weight)
        {
            name = _path.head.name;
            path = _path;
        }

        public string Name()
        {
            return name;
        }

        public Quest SourceQuest { get { return sourceQuest; } }

        public QuestBuilder Builder { get { return builder; } }

        /// <summary>
        /// The getter falls back to a new Path built from the quest name while no path is stored;
        /// both constructors assign one, so the fallback applies only after path is set to null.
        /// </summary>
        public Path path
        {
            get { return chapterPath == null ? new Path(name) : chapterPath; }
            set { chapterPath = value; }
        }

        /// <summary>
        /// Drawing a quest yields the quest itself and no entry point.
        /// </summary>
        public Quest DrawQuest(out EntryPoint entryPoint)
        {
            entryPoint = null;
            return this;
        }

        public void Enable()
        {
            disabled = false;
        }

        public void Disable()
        {
            disabled = true;
        }

        public bool IsEnabled()
        {
            return !disabled;
        }

        public void SetSourceQuest(Quest q)
        {
            sourceQuest = q;
        }

        /// <summary>
        /// One line per quest: a prefix of two spaces and the name Q give "  Q" followed by a
        /// newline.
        /// </summary>
        public string GetLog(string prefix = "")
        {
            return prefix + Name() + "\n";
        }
    }
}
