/*
 * Times an interval in seconds with the Windows performance counter: Start and Stop each store a
 * counter reading, and Duration divides their difference by the frequency the constructor reads.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ControlCenter {
	internal class HiPerfTimer {
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);

		private long startTime, stopTime;
		private long freq;
		
		public HiPerfTimer() {
			startTime = 0;
			stopTime  = 0;
	
			if (QueryPerformanceFrequency(out freq) == false) {
				throw new Win32Exception(); // 在系統計時器不支援
			}
		}

		public void Start() {
			System.Threading.Thread.Sleep(0);	// 等待計時 tick
			QueryPerformanceCounter(out startTime);
		}

		public void Stop() {
			QueryPerformanceCounter(out stopTime);
		}

		public double Duration {
			get {
				// E.g. readings 2,500,000 ticks apart at 10,000,000 ticks per second give 0.25.
				return  (double)(stopTime - startTime) / (double) freq;
			}
		}
	}
}
