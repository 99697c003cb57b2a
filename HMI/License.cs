/*
 * Wraps two native sharedmemory.dll exports: one fills a six-byte buffer that is read back as
 * ASCII text, the other receives a key's ASCII bytes and returns its status.
 */
namespace HMI
{
  internal class License
  {
    [System.Runtime.InteropServices.DllImport("sharedmemory.dll", EntryPoint = "sm_GetPCIDCode")]
    static extern uint sm_GetPCIDCode(byte[] byteArray);
    [System.Runtime.InteropServices.DllImport("sharedmemory.dll", EntryPoint = "sm_SetLicenseCode20191225")]
    static extern uint sm_SetLicenseCode20191225(byte[] byteArray);
    public static string GetPCIDCode()
    {
      string result = "";
      // Any exception, including a missing DLL, is only written to the console, so callers get an
      // empty string.
      try
      {
        byte[] bytes = new byte[6];
        sm_GetPCIDCode(bytes);
        result = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);
      }
      catch (System.Exception ex)
      {
        System.Console.Write(ex.Message);
      }

      return result;
    }
    public static uint SetLicenseCode(string key)
    {
      uint retVal = 0;
      byte[] bytes = System.Text.Encoding.ASCII.GetBytes(key);
      // A key that does not encode to exactly ten bytes returns 0 without reaching native code.
      if (bytes.Length != 10)
        return retVal;

      retVal = sm_SetLicenseCode20191225(bytes);
      return retVal;
    }
  }
}
