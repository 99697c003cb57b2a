/*
 * Wraps a scanning library so that only the first process counted in shared memory acts as master.
 * sk_Init decides this once and stores it in a static flag, and only a master initialises the
 * library. Only a master mounts or unmounts interfaces and shuts the library down; on a client
 * those calls return or do nothing. The status, delay, count and scan-type methods pass straight
 * through to the library with no master check, so they run on clients too.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ScanKey
{
	/// <summary>
	/// ScanKernel 的摘要描述。
	/// </summary>
	public class ScanKernel
	{
		#region OAPI

		/// <summary>
		/// Returns milliseconds since system start in a uint that wraps around, so sk_StartScan
		/// measures elapsed time by unsigned subtraction.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern uint GetTickCount();

		#endregion	
	
		#region Properties
		ScanEngine.Lib lib;
		SharedMemory.SharedMemOperator Reg = null;
		/// <summary>
		/// Static, so every ScanKernel in the process shares it; it stays false until sk_Init
		/// decides, so start, stop and shutdown do nothing before then.
		/// </summary>
		static bool IsMasterFlag = false;

		#endregion

		#region Constructor

		public ScanKernel()
		{
			lib = new ScanEngine.Lib();
			Reg = new SharedMemory.SharedMemOperator();
		}

		#endregion

		#region Methods

		/// <summary>
		/// 取得版本號
		/// </summary>
		public string sk_GetScanKernelVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		/// <summary>
		/// 若為 Master 端時，則初始化 DLL
		/// </summary>
		public bool sk_Init(string configFileName, bool needAddressMapName)
		{
			// When ThreadManager.ThreadFlag is already true, nothing is decided, the flag keeps
			// its earlier value and the call returns false.
			if(ScanEngine.ThreadManager.ThreadFlag == false)
			{
				if(IsMaster() == true)
				{
					IsMasterFlag = true;
				}
				else
				{
					IsMasterFlag = false;
				}	
	
				if(IsMasterFlag == true)
				{
					// Only the master initialises; a client falls through and also gets false, so
					// false alone does not tell a failed init from a client.
					return lib.InitLib(configFileName, needAddressMapName);
				}
			}

			return false;
		}

		/// <summary>
		/// Client 端時直接結束，Master 端時結束 DLL
		/// </summary>
		public void sk_ShutDown()
		{
			//若為 Master Process端，此時，所有的 interface 都將停止掃描.
			if(IsMasterFlag == true)
			{
				lib.EndLib();
			}	
		}

		public bool sk_StartScan(short interfaceIndex)
		{
			// A client skips mounting and waiting and still gets true.
			if(IsMasterFlag == true)
			{  
			   //Mount 此一支援結構
			   if(lib.MountInterface(interfaceIndex) == false)
			   {				
					return false;
			   }
			   
			   //等待所有儲存區域資訊起始動作完成
			   uint dwTickCount = GetTickCount();

			   // Busy-polls with no sleep until FinishUpdateData reports done or 20000 ms pass;
			   // across a wrap, a start of 4294967000 and a reading of 19704 give 296 + 19704 =
			   // 20000 in uint arithmetic, so the loop still stops.
			   while(WaitInitializeCompeleted(interfaceIndex) == false)
			   {
					if((GetTickCount() - dwTickCount) >= 20000)
					{
						break;
					}
				}
                
			}

			// Also reached after the 20000 ms timeout, so true does not mean the update data
			// finished.
			return true;
		}

		public void sk_StopScan(short interfaceIndex)
		{
			if(IsMasterFlag == true)
			{
			  //卸載此一支援結構
			  lib.UnMountInterface(interfaceIndex);
			}
		}

		/// <summary>
		/// 等待初始化完成
		/// </summary>
		/// <param name="interfaceIndex"></param>
		private bool WaitInitializeCompeleted(short interfaceIndex)
		{
			//若為 Client process,時則不進行刷新動作
			if(IsMasterFlag == true)
			{
				return lib.FinishUpdateData(interfaceIndex);
			}
			
			// A client has no data to refresh, so it counts as already finished.
			return true;
		}
		#endregion

		#region Interface

		/// <summary>
		/// 取得 Interface 數量
		/// </summary>
		public uint sk_GetInterfaceCount(ref short interfaceCnt)
		{
			// A 128-entry scratch buffer for the library's status output; its contents are dropped
			// and only the returned code and interfaceCnt reach the caller.
			short[] iStatus = new short[128];

			return (uint)lib.GetInterfaceCount(ref iStatus,ref interfaceCnt);
		}

		/// <summary>
		/// 取得 Interface 狀態
		/// </summary>
		/// <param name="interfaceIndex"></param>
		public uint sk_GetInterfaceInfo(short interfaceIndex,
										ref short openStatus,
										ref short deviceCount,
										ref short errorDeviceCnt,
										ref int serialScanTime)
		{
			return lib.GetInterfaceStatus(interfaceIndex, ref openStatus, ref errorDeviceCnt, ref deviceCount, ref serialScanTime);
		}

		#endregion

		#region Device

		public uint sk_GetDeviceInfo(short interfaceIndex,
									 short deviceIndex,
			                         ref short serviceCnt,
			                         ref short errorServiceCnt, 
			                         ref short ifWDTEnabled,
			                         ref short wdtTimeout,
									 ref short wdtStatus)
		{
			// Pure pass-through, with no master check, so a client process reads the same device
			// data.
			return lib.GetDeviceInfo(interfaceIndex,
						  deviceIndex, 
						  ref serviceCnt,
						  ref errorServiceCnt, 
						  ref ifWDTEnabled, 
						  ref wdtTimeout, 
						  ref wdtStatus);
		}

		/// <summary>
		/// 取得 Interface 上 Device 其 ID
		/// </summary>
		/// <param name="interfaceIndex"></param>
		public void GetInterfaceDeviceList(short interfaceIndex, ref short deviceCnt, ref string[] deviceID)
		{			
			lib.GetInterfaceDeviceList(interfaceIndex, ref deviceCnt, ref deviceID);
		}

		#endregion

		#region Service

		public uint sk_GetServiceInfo(short interfaceIndex,
                                   short deviceIndex, 
                                   short serviceIndex, 
                                   ref short writeStatus,
                                   ref short readStatus)
		{
			return lib.GetServiceInfo(interfaceIndex, deviceIndex, serviceIndex, ref writeStatus, ref readStatus);
		} 

		#endregion

		#region Private methods

		/// <summary>
		/// 判斷開啟本支程式是否為最先開啟者
		/// </summary>
		private bool IsMaster()
		{
			// True only when the shared-memory count is exactly 1; any other count makes this
			// process a client.
			if(Reg.GetInstanseCount() == 1)
				return true;

			return false;
		}

		#endregion

		#region Extension methods
		/// <summary>
		/// 儲存掃描延遲
		/// </summary>
		/// <param name="innerPara"></param>
		/// <param name="outerPara"></param>
		public void SaveScanLoopDelay(ushort innerPara, ushort outerPara)
		{
			// Like every method below, this forwards to the library without checking the master
			// flag.
			lib.SaveScanLoopDelay(innerPara, outerPara);
		}
		
		/// <summary>
		/// 讀取掃描延遲
		/// </summary>
		/// <param name="innerPara"></param>
		/// <param name="outerPara"></param>
		public uint GetScanLoopDelay( ref ushort innerPara, ref ushort outerPara)
		{
			return lib.GetScanLoopDelay( ref innerPara,  ref outerPara);
		}

		/// <summary>
		/// 設定 interface 重複掃描次數
		/// </summary>
		/// <param name="type"></param>
		/// <param name="cnt"></param>
		public void SaveScanCNT(short interfaceIndex, short type, ushort cnt)
		{
			lib.SaveScanCNT(interfaceIndex, type, cnt);
		}

		/// <summary>
		/// 讀取重複掃描次數
		/// </summary>
		/// <param name="type"></param>
		/// <param name="cnt"></param>
		public uint GetScanCNT(short interfaceIndex, short  type, ref short cnt)
		{
            return lib.GetScanCNT(interfaceIndex, type, ref cnt);
		}
		#endregion

		#region 8K Special interface
		
		public void Set8KScanType(short type)
		{
			// Only stores the type in the library; any effect on scanning depends on the library.
			lib.Set8KScanType(type);
		}

		public void Get8KScanType(ref short type)
		{
			lib.Get8KScanType(ref type);
		}
		
		#endregion
	}
}
