/*
 * Shows a small meter window whose two labels report memory and processor use, refreshed by a
 * dispatcher timer that the constructor starts. Window_Loaded restores size, position, and window
 * and button colours from CpuMeter.ini beside the executable, and primes the idle-process counter
 * that the Tick handler reads. Closing the window writes size and position back, while the colour
 * keys are written by Window1. bts_Click opens Window1 modally, and that dialog builds the
 * replacement MainWindow.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Management;
using System.Windows.Input;
using System.Runtime.InteropServices;
using CpuMeter.Properties;
using System.IO;



namespace CPUメーター
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private static MainWindow _instance;
        public static MainWindow Instance
        {
            get { return _instance; }
            set { _instance = value; }
        }

        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Null until Window_Loaded creates it, even though the timer already runs from the
        /// constructor, so dispatcherTimer_Tick has to check it for null.
        /// </summary>
        PerformanceCounter idleCounter;


        [DllImport("kernel32")]
        private static extern void GetSystemInfo(
    ref SYSTEM_INFO lpSystemInfo);
       /// <summary>
       /// Field order and sizes follow the native SYSTEM_INFO layout that GetSystemInfo fills in.
       /// Reordering or resizing a field would shift where dwNumberOfProcessors is read from.
       /// </summary>
       public struct SYSTEM_INFO
        {
            public int dwOemId;
            public int dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public IntPtr dwActiveProcessorMask;
            public int dwNumberOfProcessors;
            public int dwProcessorType;
            public int dwAllocationGranularity;
            public Int16 dwProcessorLevel;
            public Int16 dwProcessorRevision;
        }


        /// <summary>
        /// Reads and writes key=value entries under [section] headers of one INI file through the
        /// kernel32 profile calls. It holds only the path, so every access goes to the file.
        /// </summary>
        public class IniFile
        {            
            string filePath;

            [DllImport("kernel32.dll")]
            private static extern int GetPrivateProfileString(
                string lpApplicationName,
                string lpKeyName,
                string lpDefault,
                StringBuilder lpReturnedstring,
                int nSize,
                string lpFileName);

            [DllImport("kernel32.dll")]
            private static extern int WritePrivateProfileString(
                string lpApplicationName,
                string lpKeyName,
                string lpstring,
                string lpFileName);

            public IniFile(string filePath)
            {
                this.filePath = filePath;
            }

            public string this[string section, string key]
            {
                get
                {
                    // A value longer than the 256-character buffer comes back cut short. A missing
                    // key or file yields the empty default.
                    StringBuilder sb = new StringBuilder(256);
                    GetPrivateProfileString(section, key, string.Empty, sb, sb.Capacity, filePath);
                    return sb.ToString();
                }
                set
                {
                    WritePrivateProfileString(section, key, value, filePath);
                }
            }
            /// <summary>
            /// Does the same lookup as the indexer, but with a default supplied by the caller, so
            /// that Window_Loaded can give every key a numeric fallback.
            /// </summary>
            public string GetValue(string section, string key, string defaultvalue)
            {
                StringBuilder sb = new StringBuilder(256);
                GetPrivateProfileString(section, key, defaultvalue, sb, sb.Capacity, filePath);
                return sb.ToString();
            }
        }




        public MainWindow()
        {
            InitializeComponent();

            //ウィンドウを更新する間隔を指定(今回は３秒)
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 3);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Reads the file on every load, so a MainWindow created by Window1 picks up the colours
        /// that Window1 has just written.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //INIファイル読み込み処理

            IniFile iniFile = new IniFile(System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\CpuMeter.ini");

            // A missing key, or a missing CpuMeter.ini, gives the default beside it (the window's
            // own 130 by 90 at 10,10, white with grey buttons). An empty value or other text that
            // is not a number still throws a FormatException.
            this.Height = Convert.ToDouble(iniFile.GetValue("Environment", "vHeight", "90"));
            this.Width = Convert.ToDouble(iniFile.GetValue("Environment", "vWidth", "130"));
            this.Top = Convert.ToDouble(iniFile.GetValue("Environment", "vTop", "10"));
            this.Left = Convert.ToDouble(iniFile.GetValue("Environment", "vLeft", "10"));
            
            // Convert.ToByte throws OverflowException for values outside 0 to 255. This group sets
            // the window's alpha, red, green and blue, and the next group sets the same for the
            // buttons.
            byte A = Convert.ToByte(iniFile.GetValue("Environment", "vA", "255"));
            byte R = Convert.ToByte(iniFile.GetValue("Environment", "vR", "255"));
            byte G = Convert.ToByte(iniFile.GetValue("Environment", "vG", "255"));
            byte B = Convert.ToByte(iniFile.GetValue("Environment", "vB", "255"));

            byte bA = Convert.ToByte(iniFile.GetValue("Environment", "vbtA", "255"));
            byte bR = Convert.ToByte(iniFile.GetValue("Environment", "vbtR", "221"));
            byte bG = Convert.ToByte(iniFile.GetValue("Environment", "vbtG", "221"));
            byte bB = Convert.ToByte(iniFile.GetValue("Environment", "vbtB", "221"));

            SolidColorBrush windowBrush = new SolidColorBrush();
            windowBrush.Color = Color.FromArgb(A, R, G, B);
            this.Background = windowBrush;

            SolidColorBrush buttonBrush = new SolidColorBrush();
            buttonBrush.Color = Color.FromArgb(bA, bR, bG, bB);
            btp.Background = buttonBrush;
            btm.Background = buttonBrush;
            btc.Background = buttonBrush;
            btr.Background = buttonBrush;
            bts.Background = buttonBrush;

            int screenHeight;
            int screenWidth;

            // Only the top-left corner is tested, and only against the primary screen's size. For
            // example, a saved Top of 2000 on a screen 1080 high sends the window back to 10,10,
            // while a window hanging off the right edge stays where it is.
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            screenHeight = bounds.Height;
            screenWidth = bounds.Width;

            //INIファイルに保存されてるウィンドウの位置が、実画面の外側ならウィンドウの位置を初期化
            if(screenHeight < this.Top || screenWidth < this.Left || 0 > this.Top || 0 > this.Left)
            {
                this.Top = 10;
                this.Left = 10;
            }

            //ウィンドウ移動
            this.MouseLeftButtonDown += (s, args) =>
            {
                this.DragMove();
            };

            //CPU使用率取得PerformanceCounterを設定（おまじない)
            idleCounter = new PerformanceCounter();
            // Reads the Idle process's processor time, which adds up over all processors; on four
            // processors it can reach 400, so the Tick handler divides by the processor count.
            idleCounter.CategoryName = "Process";
            idleCounter.CounterName = "% Processor Time";
            idleCounter.InstanceName = "idle";
            // The first NextValue on this counter only takes a starting sample and returns 0, so
            // the first Tick already gets a real reading.
            idleCounter.NextValue();
        }

        void image1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        /// <summary>
        /// The red background is not saved to the INI file.
        /// </summary>
        void image1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SolidColorBrush windowBrush = new SolidColorBrush();
                windowBrush.Color = Colors.Red;
                this.Background = windowBrush;
            }
        }

        void btp_Click(object sender, RoutedEventArgs e)
        {
            this.Width = Width + 13;//横幅を13増やす
            this.Height = Height + 9;//立幅を9増やす
            btp.Focusable = false;
        }

        void btm_Click(object sender, RoutedEventArgs e)
        {
            // The size stops at zero, since WPF throws if Width or Height is set below it.
            this.Width = Math.Max(Width - 13, 0);//横幅を13減らす
            this.Height = Math.Max(Height - 9, 0);//立幅を9減らす
            btm.Focusable = false;
        }

        void btr_Click(object sender, RoutedEventArgs e)
        {
            this.Width = 130; this.Height = 90;
            btr.Focusable = false;
        }

        void btc_Click(object sender, RoutedEventArgs e)
        {
            // Closing runs Window_Closing_1, so size and position are saved on this path too.
            this.Close();
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // 物理メモリ情報の使用状況を取得する
            ManagementClass os = new ManagementClass("Win32_OperatingSystem");
            // Win32_OperatingSystem reports both sizes in kilobytes. The loop keeps the values
            // from the last instance returned, normally the only one.
            ManagementObjectCollection instances = os.GetInstances();

            // If no instance comes back, both values stay 0 and the division gives NaN. Example:
            // 2,000,000 free of 8,000,000 gives 100 - 25 = 75, so the label reads "RAM : 75％".
            // Math.Ceiling rounds 74.3 up to 75, and "00" pads 5 to "05".
            object totalVisibleMemorySize = 0;
            object freePhysicalMemory = 0;

            foreach (ManagementObject instance in instances)
            {
                // 物理メモリの総容量
                totalVisibleMemorySize = instance["TotalVisibleMemorySize"];

                // 空き物理メモリ容量
                freePhysicalMemory = instance["FreePhysicalMemory"];

                //Managementリソース開放
                instance.Dispose();
            }

            //Managementリソース開放
            instances.Dispose();
            os.Dispose();


            //画面にRAMの情報を出力
            label2.Content = "RAM : " + Math.Ceiling(100 - Convert.ToDouble(freePhysicalMemory.ToString()) / Convert.ToDouble(totalVisibleMemorySize.ToString()) * 100D).ToString("00") + @"％";


            //ここまでがWin7で使用中の物理メモリメモリの使用状況を抜き出している所


            // CPUの情報を取得する
            SYSTEM_INFO systemInfo = new SYSTEM_INFO();
            GetSystemInfo(ref systemInfo);
            int cpuCount = systemInfo.dwNumberOfProcessors;

            // Example: with 4 processors and an idle reading of 310, 310 / 4 = 77.5, and 100 -
            // 77.5 = 22.5, which rounds up to "CPU : 23％". Before Window_Loaded runs, label1 keeps
            // whatever it already showed.
            if (idleCounter != null)
            {
                //画面にCPUの情報を出力
                label1.Content = "CPU : " + Math.Ceiling(100 - (idleCounter.NextValue() / cpuCount)).ToString("00") + @"％";
            }
            //ここまでで使用中のCPUの使用状況を抜き出している
        }

        /// <summary>
        /// Only size and position are written here; the colour keys stay as Window1 last wrote
        /// them.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // タイマー停止（閉じた後も動き続けないように）
            dispatcherTimer.Stop();

            //INIファイル書き出し処理
            IniFile iniFile = new IniFile(System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\CpuMeter.ini");

            iniFile["Environment", "vHeight"] = Height.ToString();
            iniFile["Environment", "vWidth"] = Width.ToString();
            iniFile["Environment", "vTop"] = Top.ToString();
            iniFile["Environment", "vLeft"] = Left.ToString();
        }


        /// <summary>
        /// Window1's bto and btc handlers each create and show a fresh MainWindow. Once ShowDialog
        /// returns, this window closes, and its Closing handler saves its size and position.
        /// </summary>
        private void bts_Click(object sender, RoutedEventArgs e)
        {
            Window1 skinDialog = new Window1();
            skinDialog.ShowDialog();

            bts.Focusable = false;
            this.Close();
        }
    }
}
