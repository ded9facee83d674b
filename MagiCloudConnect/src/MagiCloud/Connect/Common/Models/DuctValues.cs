namespace MagiCloud.Connect.Common.Models
{
	/// <summary>
	/// Airflows and pressure drops of the supply and extract sides, as text.
	/// </summary>
	public class DuctValues
	{
		public string SupplyAirflow { get; set; }
		public string SupplyPressureDrop { get; set; }
		public string ExtractAirflow { get; set; }
		public string ExtractPressureDrop { get; set; }
	}

	/// <summary>
	/// One value handed to the selection tool as energy-file data.
	/// </summary>
	public class EnergyFileDataSingleValue<T>
	{
		public EnergyFileDataSingleValue(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}
}
