/*
 * Wraps two native calls: one fills six bytes that are read as ASCII into a machine identifier,
 * the other takes a ten-byte ASCII license code and returns the native result.
 */
using System;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;

namespace ControlCenter
{
	/// <summary>
	/// License 的摘要描述。
	/// </summary>
	internal class License
	{
		[DllImport("sharedmemory.dll")]
		private static extern uint sm_GetPCIDCode(byte[] byteArray);

		[DllImport("sharedmemory.dll")]
		private static extern uint sm_SetLicenseCode20191225(byte[] byteArray);

		public static string GetPCIDCode()
		{
			string sPCID = "";
			byte[] byteArray;

			try
			{
				byteArray = new byte[6];
				sm_GetPCIDCode(byteArray);
	
				sPCID = Encoding.ASCII.GetString(byteArray, 0, byteArray.Length);
			}
			catch (Exception exp)
			{
				Console.Write(exp.Message);
			}

			return sPCID;
		}
		public static uint SetLicenseCode(string code)
		{
			uint nRetVal = 0;
			byte[] byteArray = Encoding.ASCII.GetBytes(code);
			// Codes that are not exactly 10 ASCII bytes return 0 without any native call.
			if (byteArray.Length != 10) return nRetVal;
			nRetVal = sm_SetLicenseCode20191225(byteArray);
			return nRetVal;
		}

		public License()
		{

		}
	}
}
