namespace ScanEngine
{
	/// <summary>
	/// The numbers of the services and module types in the config file, the same numbers 013's
	/// engine uses for them.
	/// </summary>
	internal class PacParameter
	{
		public enum ServiceType : short
		{
			DIScan = 0,
			DO = 1,
			Output = 3,
			DI = 6,
			Input = 7,
			ChkSum = 8,
			WDTReset = 9,
			WDTSet = 10,
			CMDSet = 11
		}

		public enum IOType : short
		{
			_8K = 0
		}
	}
}
