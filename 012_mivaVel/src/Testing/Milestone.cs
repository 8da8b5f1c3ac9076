/*
 * Named test milestone holding an ordered list of properties, which it can build from XML and
 * write back to XML.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;

namespace mivaVel.Testing
{
	public class Milestone {
		private const string MILESTONE = "Milestone";
		private const string NAME = "Name";

		private string m_Name;
		private List<MilestoneProperty> m_Properties;
		
		#region Constructors

		public Milestone(string name) {
			m_Name = name;
			m_Properties = new List<MilestoneProperty>();
		}

		/// <summary>
		/// The root element's own name is not checked. A missing Name attribute leaves the name
		/// empty, and every child element becomes a property in document order.
		/// </summary>
		public Milestone(XElement root) {
			m_Name = "";
			m_Properties = new List <MilestoneProperty>();
			
			XAttribute atts = root.Attribute(NAME);
			if (atts != null) {
				m_Name = atts.Value;
			}
			foreach (XElement element in root.Elements()) {
				m_Properties.Add(new MilestoneProperty(element));
			}
		}
		#endregion

		public void Attach(MilestoneProperty property) {
			m_Properties.Add(property);
		}

		public XElement Serialize() {
			// Round trip: produces a Milestone element with a Name attribute and one child per
			// property, in list order.
			XElement m = new XElement(MILESTONE, new XAttribute(NAME, m_Name));

			foreach (MilestoneProperty property in m_Properties) {
				m.Add(property.Serialize());
			}

			return m;
		}

		/// <summary>
		/// This is an overload, not an override of object.Equals. It compares names, then
		/// properties pairwise by position, so the same properties in a different order are
		/// unequal.
		/// </summary>
		public bool Equals(Milestone milestone) {
			if (milestone.m_Name != m_Name) return false;
			if (milestone.m_Properties.Count != m_Properties.Count) return false;

			for (int i = 0; i < m_Properties.Count; i++) {
				if (!(m_Properties[i].Equals(milestone.m_Properties[i]))) return false;
			}

			return true;
		}
	}
}
