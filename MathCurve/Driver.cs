/*
 * Simulates a device driver for a host that reads values from shared memory. The host sets
 * register offsets and a project on `Driver`. The `Project` setter reads each device's ID, mode
 * and amplitude and gives each of its two channels consecutive input-register addresses. `Start`
 * hands the finished settings to a `DriverScan` and runs its endless `Scan` loop on a new thread.
 * Every 200 ms that loop computes one curve value and one random value per device and writes both
 * into shared memory at that device's registers. `InputRegisterOffset` must be set before
 * `Project`, and `Project` before `Start`; otherwise the addresses begin at -1 or the scanner sees
 * zero devices.
 */
using System;
using System.Collections.Generic;
using PlugInDriver;
using Project;
using System.Threading;

namespace MathCurve
{
    //設備資訊
    struct MathCurveDevice
    {
        //ID
        public string ID;
        //模式
        public string Mode;
        //振幅
        public int Amplitude;
        //頻道設定
        public List<MathCurveChannel> Channel;
        //宣告每個設備具有的頻道數
        public static int ChannelNum = 2;
    }//struct MathCurveDevice

    //頻道設定
    struct MathCurveChannel
    {
        //輸入暫存器指標
        public int InputRegisterPointer;
    }//struct MathCurveChannel

    //設定
    struct MathCurveDriver
    {
        //驅動程式屬性
        public string DriverProperty;
        //設備數量
        public int DeviceNum;
        //設備列表
        public List<MathCurveDevice> Device;
    }//struct MathCurveDriver

    /// <summary>
    /// Host-facing side of the driver: the setters build the session settings, `Start` and `Stop`
    /// control the scanner thread, and `GetLastError` passes through the scanner's error code.
    /// </summary>
    public class Driver : IDriver
    {
        //記錄專案
        private XMLProject _project;

        //掃瞄器執行緒的委派方法
        private ThreadStart threadDelegate;

        //掃瞄器執行緒
        private Thread threadScan;

        //輸入暫存器偏移量
        private int _inputRegisterOffset = -1; //-1為未分配

        //保持暫存器偏移量
        private int _holdingRegisterOffset = -1;

        //輸入狀態偏移量
        private int _inputStatusOffset = -1;

        //線盤狀態偏移量
        private int _coilStatusOffset = -1;

        //宣告目前工作階段的驅動程式設定檔
        private MathCurveDriver mathCurveDriver = new MathCurveDriver();

        //宣告驅動程式的掃瞄器
        private DriverScan driverScan = new DriverScan();

        #region "Properties..."
        //驅動程式掃瞄器的輸入暫存器偏移量
        public int InputRegisterOffset
        {
            // Write-only; it is the first input-register address that the `Project` setter hands
            // out, so it must be set before `Project`.
            set
            {
                // The `Project` setter advances this field as it assigns channels, so after setup
                // it holds the next free address rather than the value set here.
                _inputRegisterOffset = value;
            }//set
        }//InputRegisterOffset

        //驅動程式掃瞄器的保持暫存器偏移量
        public int HoldingRegisterOffset
        {
            // Write-only, like the other offsets; the value is kept in a field of this driver.
            set
            {
                _holdingRegisterOffset = value;
            }//set
        }//HoldingRegisterOffset

        //驅動程式掃瞄器的輸入狀態偏移量
        public int InputStatusOffset
        {
            set
            {
                _inputStatusOffset = value;
            }//set
        }//InputStatusOffset

        //驅動程式掃瞄器的線盤狀態偏移量
        public int CoilStatusOffset
        {
            set
            {
                _coilStatusOffset = value;
            }//set
        }//CoilStatusOffset

        //視覺化組態軟體專案
        public XMLProject Project
        {
            // The device count and amplitudes go through `Convert.ToInt16`, so non-numeric text or
            // values outside -32768..32767 throw here. For example, with an input offset of 100
            // and two devices, device 0 gets registers 100 and 101 and device 1 gets 102 and 103,
            // leaving the offset at 104. Setting `Project` again rebuilds the device list but
            // keeps counting from the advanced offset. `DeviceKey` is set to each device's key
            // before the `GetDevice` reads for that device.
            set
            {
                //儲存專案
                _project = value;

                ////////////////////驅動程式層級開始
                //因為作用區域內只會有本驅動程式的設定，所以可以不用傳進去
                _project.DriverKey = "MathCurve";

                //取得此驅動程式所擁有的設備數量
                int deviceNum = Convert.ToInt16(_project.DeviceNum);

                //將設備數量傳入目前的工作階段
                mathCurveDriver.DeviceNum = deviceNum;

                //將驅動程式屬性傳入目前的工作階段
                mathCurveDriver.DriverProperty = _project.GetDriver("DriverProperty");

                //宣告設備列表
                mathCurveDriver.Device = new List<MathCurveDevice>();
                ////////////////////驅動程式層級結束

                ////////////////////設備層級開始
                //控制設備的for迴圈開始//
                for (int i = 0; i < deviceNum; i++)
                {
                    //要求定址設備時，需要依照設備在PLCSimulator的索引
                    _project.DeviceKey = _project.GetDeviceKey(i);

                    //宣告一個設備結構
                    MathCurveDevice device = new MathCurveDevice();

                    //取得設備的ID
                    device.ID = _project.GetDevice("ID");

                    //取得設備的模式
                    device.Mode = _project.GetDevice("Mode");

                    //取得設備的振幅
                    string amplitude = _project.GetDevice("Amplitude");

                    //檢查是否有取得振幅
                    if (amplitude == "")
                    {
                        //如果沒有取得振幅,則將振幅設為10
                        amplitude = "10";
                    }//if (amplitude == "")

                    //將設備的振幅轉成int型態
                    device.Amplitude = Convert.ToInt16(amplitude);

                    //宣告頻道結構
                    device.Channel = new List<MathCurveChannel>();

                    //使用for迴圈自動給予變數與設定頻道
                    for (int j = 0; j < MathCurveDevice.ChannelNum; j++)
                    {
                        //宣告一個新的頻道結構
                        MathCurveChannel channel = new MathCurveChannel();

                        //每個頻道佔用一個輸入暫存器
                        channel.InputRegisterPointer = _inputRegisterOffset;

                        //自動遞增
                        _inputRegisterOffset++;

                        //將頻道結構放入設備結構中
                        device.Channel.Add(channel);
                    }//for (int j = 0; j < MathCurveDevice.ChannelNum; j++)


                    //將設備放入目前工作階段
                    mathCurveDriver.Device.Add(device);
                }//控制設備的for迴圈結束//
                ////////////////////設備層級結束
            }//set
        }//Project
        #endregion

        //驅動程式開始運作。初始化while(true)驅動程式掃瞄器中的迴圈
        public void Start()
        {
            //控制驅動程式掃瞄器
            //將已經設定好的驅動程式設定檔傳進去
            driverScan.SetDriver(mathCurveDriver);

            //將驅動程式掃瞄器設定為執行緒的委派方法
            threadDelegate = new ThreadStart(driverScan.Scan);

            //宣告新執行緒
            threadScan = new Thread(threadDelegate);

            //開始執行緒
            threadScan.Start();
        }//Start

        //驅動程式停止運作。殺死線程來終止并將資源釋放
        public void Stop()
        {
            //殺死線程來終止并將資源釋放
            threadScan.Abort();
        }//Stop

        //取得本驅動程式最後錯誤代碼
        public int GetLastError()
        {
            //取得驅動程式掃瞄器中的最後錯誤代碼
            return driverScan.LastError;
        }//GetLastError
    }//public class Driver : IDriver

    //驅動程式掃瞄器
    class DriverScan
    {
        //宣告共享內存物件
        SharedMemory.SharedMemOperator RegOperator = new SharedMemory.SharedMemOperator();

        //宣告目前工作階段的驅動程式設定檔
        private MathCurveDriver mathCurveDriver;

        //最後的錯誤代碼
        private int _lastError;

        #region "Properties..."
        //設定目前工作階段的驅動程式設定檔
        //寫:傳入設定檔
        public void SetDriver(MathCurveDriver value)
        {
            //設定目前工作階段的驅動程式設定檔
            mathCurveDriver = value;
        }//SetDriver

        //最後的錯誤代碼
        //讀:取得最後的錯誤代碼
        public int LastError
        {
            // Read by `Driver.GetLastError` on the caller's thread while `Scan` runs on the
            // scanner thread.
            get
            {
                //取得最後的錯誤代碼
                return _lastError;
            }//get
        }//LastError
        #endregion

        //While(True)驅動程式掃瞄器中的迴圈
        public void Scan()
        {
            //亂數
            Random random = new Random();

            //迴圈掃瞄
            while (true)
            {
                // The loop runs to `DeviceNum`, not `Device.Count`, so the two must agree as the
                // `Project` setter leaves them. Each device's two values are written as one block
                // starting at `Channel[0]`'s pointer. This relies on its channels having
                // consecutive addresses.
                if (mathCurveDriver.DeviceNum > 0)
                {
                    //為設備設定標籤
                    for (int i = 0; i < mathCurveDriver.DeviceNum; i++) { //控制設備的for迴圈開始//

                        //MathCurveDevice
                        short[] tagValues = { 0, 0};

                        // The comparison is exact and case-sensitive, so any mode other than
                        // "Sin", including an empty one, gets the ramp below.
                        if (mathCurveDriver.Device[i].Mode == "Sin")
                        {

                            // One full sine period spans a minute of the clock's seconds. For
                            // example, with amplitude 10, second 15 gives sin(90°)·10 = 10, second
                            // 45 gives -10, and second 0 or 30 gives 0. The cast to short drops
                            // the fraction toward zero.
                            tagValues[0] = (short)(Math.Sin(DateTime.Now.Second / 60d * 360d * Math.PI / 180d) * mathCurveDriver.Device[i].Amplitude);
                        }
                        else
                        {
                            // A ramp that climbs once a minute. With amplitude 10, second 30 gives
                            // 30/60·10 = 5, second 59 gives 9.83, which truncates to 9, and it
                            // drops back to 0 at second 0.
                            tagValues[0] = (short)(DateTime.Now.Second / 60d * mathCurveDriver.Device[i].Amplitude);
                        }

                        // `Random.Next(n)` returns 0 to n-1, so amplitude 10 gives 0..9 and
                        // amplitude 0 always gives 0. A negative amplitude makes `Next` throw,
                        // which ends the scanner thread.
                        tagValues[1] = (short)random.Next(mathCurveDriver.Device[i].Amplitude);

                        //將設備數值寫入共享內存中
                        RegOperator.WriteInt16Regs(SharedMemory._RegType.tAI, mathCurveDriver.Device[i].Channel[0].InputRegisterPointer, MathCurveDevice.ChannelNum, tagValues);
                    }//控制設備的for迴圈結束//
                }//if (mathCurveDriver.DeviceNum > 0)

                //延遲時間間隔
                Thread.Sleep(200);
            }//while (true)
        }//Scan
    }//DriverScan

}//namespace MathCurve
