namespace ControlCenter
{
	/// <summary>
	/// Summary description for eLoggerButton.
	/// </summary>
	internal class eLoggerButton : PPCC.ColorButton.ColorButton
	{
		/// <summary>
		/// Adds no members, so it behaves exactly like its ColorButton base.
		/// </summary>
		public eLoggerButton()
		{}
	}
}
