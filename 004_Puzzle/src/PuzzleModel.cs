/*
 * Builds one puzzle from an XML element: the start element's blocks become the movable pieces, and
 * the end element's blocks become the target slots. Block order in the file is kept in both lists.
 * The config file name is only stored, not read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Puzzle
{
    public class PuzzleModel
    {
        private List<TangramModel> m_TangramModels;
        public List<TangramModel> TangramModels { get { return m_TangramModels; } }

        private List<TargetModel> m_TargetModels;
        public List<TargetModel> TargetModels { get { return m_TargetModels; } }

        private string m_Background;
        public string Background { get { return m_Background; } }

        private string m_ConfigFile;
        public string ConfigFile { get { return m_ConfigFile; } }

        public PuzzleModel(string configFilename, XElement root)
        {
            m_TangramModels = new List<TangramModel>();
            m_TargetModels = new List<TargetModel>();

            m_ConfigFile = configFilename;

            // The start element and its Background attribute are both required; if either is
            // missing, the constructor throws NullReferenceException.
            XElement start = root.Element("start");
            m_Background = start.Attribute("Background").Value;

            foreach (XElement block in start.Elements("block"))
            {
                m_TangramModels.Add(new TangramModel(block));
            }

            // The end element is required too, though it may have no blocks.
            XElement end = root.Element("end");
            foreach (XElement target in end.Elements("block"))
            {
                m_TargetModels.Add(new TargetModel(target));
            }
        }
    }
}
