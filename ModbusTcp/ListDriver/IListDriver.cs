namespace ListDriver
{
	/// <summary>
	/// Implemented by the designer program, the MDI parent of DeviceForm: refreshes its list of
	/// drivers and devices after the project changed.
	/// </summary>
	public interface IListDriver
	{
		void RefreshDriver();
	}
}
