/*
 * A named value of string, int, double or bool type that can be written to and read from a
 * MilestoneProperty XML element. It can be matched against another property, with doubles compared
 * within a tolerance. Each typed constructor fixes the type, and enum values are kept as their
 * name with String type. The XElement constructor starts from an empty String property and
 * overrides each part only where its attribute exists.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace mivaVel.Testing
{
	public class MilestoneProperty
	{
		private enum MilestonePropertyType
		{
			String,
			Int,
			Double,
			Bool
		}

		#region Constants

		private const string MILESTONE_PROPERTY = "MilestoneProperty";
		private const string NAME = "Name";
		private const string TYPE = "Type";
		private const string VALUE = "Value";
		private const string TOLERANCE = "Tolerance";

		#endregion

		#region Private Members

		private string m_Name;
		private MilestonePropertyType m_Type;
		private object m_Value;
		private double m_Tolerance;

		#endregion

		#region Constructor(s)

		public MilestoneProperty(string name, string value)
		{
			m_Name = name;
			m_Type = MilestonePropertyType.String;
			m_Value = value;
			m_Tolerance = 0;
		}

		public MilestoneProperty(string name, int value)
		{
			m_Name = name;
			m_Type = MilestonePropertyType.Int;
			m_Value = value;
			m_Tolerance = 0;
		}

		public MilestoneProperty(string name, double value, double tolerance)
		{
			m_Name = name;
			m_Type = MilestonePropertyType.Double;
			m_Value = value;
			m_Tolerance = tolerance;
		}

		public MilestoneProperty(string name, bool value)
		{
			m_Name = name;
			m_Type = MilestonePropertyType.Bool;
			m_Value = value;
			m_Tolerance = 0;
		}

		/// <summary>
		/// Enums lose their type here, so two enums of different types with the same name compare
		/// equal.
		/// </summary>
		public MilestoneProperty(string name, Enum value)
		{
			m_Name = name;
			m_Type = MilestonePropertyType.String;
			m_Value = value.ToString();
			m_Tolerance = 0;
		}

		public MilestoneProperty(XElement root)
		{
			m_Name = "";
			m_Type = MilestonePropertyType.String;
			m_Value = "";
			m_Tolerance = 0;

			XAttribute attr = root.Attribute(NAME);
			if (attr != null)
				m_Name = attr.Value;

			attr = root.Attribute(TYPE);
			// Parsing ignores case, so "double" also works; an unknown name throws
			// ArgumentException.
			if (attr != null)
				m_Type = (MilestonePropertyType)Enum.Parse(typeof(MilestonePropertyType), attr.Value, true);

			attr = root.Attribute(VALUE);
			if (attr != null)
			{
				// Type is read before Value so that the value is parsed by it. int.Parse uses the
				// current culture while doubles use the invariant one, and bad text throws
				// FormatException.
				switch (m_Type)
				{
					case MilestonePropertyType.String:
						m_Value = attr.Value;
						break;
					case MilestonePropertyType.Int:
						m_Value = int.Parse(attr.Value);
						break;
					case MilestonePropertyType.Double:
						m_Value = double.Parse(attr.Value, CultureInfo.InvariantCulture);
						break;
					case MilestonePropertyType.Bool:
						m_Value = bool.Parse(attr.Value);
						break;
				}
			}

			attr = root.Attribute(TOLERANCE);
			if (attr != null)
				m_Tolerance = double.Parse(attr.Value, CultureInfo.InvariantCulture);
		}

		#endregion

		#region Serialization

		public XElement Serialize()
		{
			// XAttribute writes doubles and bools in XML form, with invariant digits and lowercase
			// true/false, which the XElement constructor reads back.
			return new XElement(MILESTONE_PROPERTY,
					new XAttribute(NAME, m_Name),
					new XAttribute(TYPE, m_Type),
					new XAttribute(VALUE, m_Value),
					new XAttribute(TOLERANCE, m_Tolerance)
				);
		}

		#endregion

		#region Comparison

		/// <summary>
		/// This overloads object.Equals rather than overriding it, so code calling Equals(object)
		/// still compares references; property must not be null.
		/// </summary>
		public bool Equals(MilestoneProperty property)
		{
			// Name
			if (property.m_Name != m_Name)
				return false;

			// Type
			if (property.m_Type != m_Type)
				return false;

			// Value
			object valueA = property.m_Value;
			switch (m_Type)
			{
				case MilestonePropertyType.String:
					if ((string)valueA != (string)m_Value)
						return false;
					break;
				case MilestonePropertyType.Int:
					if ((int)valueA != (int)m_Value)
						return false;
					break;
				case MilestonePropertyType.Bool:
					if ((bool)valueA != (bool)m_Value)
						return false;
					break;
				case MilestonePropertyType.Double:
					object value = m_Value;
					// Uses this instance's tolerance with inclusive bounds: a value of 1.0 with
					// tolerance 0.05 matches 1.04 but not 1.06.
					if ((double)valueA > (double)value + m_Tolerance || (double)valueA < (double)value - m_Tolerance)
						return false;
					break;
			}

			return true;
		}
		#endregion
	}
}
