namespace PlatinumView
{
	using System;

	/// <summary>
	/// Object used to transmit Tomos Criterias
	/// </summary>
	public class UITomosSettings
	{
		public int myExamType;

		public bool containsMetal;

		public UnitValue myThickness;

		public UITomosSettings(int examType, bool hasMetal, UnitValue thickness)
		{
			this.containsMetal = hasMetal;
			this.myExamType = examType;
			// Stores a copy of the thickness, so later changes to the caller's value do not reach
			// these settings.
			this.myThickness = new UnitValue(thickness);
		}
	}
}
