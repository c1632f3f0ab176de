/*
 * Lets the user pick one of seven preset skins for the meter. Window_Loaded fills comboBox1, and
 * comboBox1_SelectionChanged stores the chosen skin's window and button ARGB bytes in fields,
 * previews them on this dialog and shows bto. bto_Click writes the eight bytes to CpuMeter.ini
 * beside the executable. Both bto_Click and btc_Click then create and show a fresh MainWindow,
 * record it in MainWindow.Instance and close the dialog.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;


namespace CPUメーター
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Window colour set by comboBox1_SelectionChanged and passed to Color.FromArgb in alpha,
        /// red, green, blue order. All four stay 0 until a non-blank entry is picked.
        /// </summary>
        byte A;
        byte R;
        byte G;
        byte B;

        /// <summary>
        /// Button colour, in the same order as the window colour.
        /// </summary>
        byte bA;
        byte bR;
        byte bG;
        byte bB;


        [DllImport("kernel32")]
        private static extern void GetSystemInfo(
            ref SYSTEM_INFO lpSystemInfo);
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
        /// The same INI wrapper as MainWindow.IniFile; only its indexer setter is called here.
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
                    StringBuilder sb = new StringBuilder(256);
                    GetPrivateProfileString(section, key, string.Empty, sb, sb.Capacity, filePath);
                    return sb.ToString();
                }
                set
                {
                    WritePrivateProfileString(section, key, value, filePath);
                }
            }
            public string GetValue(string section, string key, string defaultvalue)
            {
                StringBuilder sb = new StringBuilder(256);
                GetPrivateProfileString(section, key, defaultvalue, sb, sb.Capacity, filePath);
                return sb.ToString();
            }
        }



        public Window1()
        {
            InitializeComponent();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //ウィンドウ移動
            this.MouseLeftButtonDown += (s, args) =>
            {
                this.DragMove();
            };

            //　スキン色選択
            comboBox1.Items.Add("");
            // The blank entry added just before this one takes index 0, so indices 1 to 7 line up
            // with the branches in comboBox1_SelectionChanged. Inserting or reordering items
            // changes which colours each name gets.
            comboBox1.Items.Add("Black");
            comboBox1.Items.Add("Blue");
            comboBox1.Items.Add("Green");
            comboBox1.Items.Add("Orange");
            comboBox1.Items.Add("Pink");
            comboBox1.Items.Add("Red");
            comboBox1.Items.Add("Yellow");
        }

        void btc_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written here, so the new window loads whatever colours are already in
            // CpuMeter.ini.
            MainWindow mainWindow = new MainWindow();
            // Updated so that Instance points at the window now on screen.
            MainWindow.Instance = mainWindow;
            mainWindow.Show();
            this.Close();
        }

        void bto_Click(object sender, RoutedEventArgs e)
        {
            //INIファイル書き出し処理

            IniFile iniFile = new IniFile(System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\CpuMeter.ini");
            // Written as decimal text under the same keys that MainWindow's Window_Loaded reads
            // back with Convert.ToByte. The values are those set by the last non-blank selection.
            iniFile["Environment", "vA"] = A.ToString();
            iniFile["Environment", "vR"] = R.ToString();
            iniFile["Environment", "vG"] = G.ToString();
            iniFile["Environment", "vB"] = B.ToString();
            iniFile["Environment", "vbtA"] = bA.ToString();
            iniFile["Environment", "vbtR"] = bR.ToString();
            iniFile["Environment", "vbtG"] = bG.ToString();
            iniFile["Environment", "vbtB"] = bB.ToString();


            // The new window's Window_Loaded reads the file just written, so the chosen skin
            // appears there.
            MainWindow mainWindow = new MainWindow();
            MainWindow.Instance = mainWindow;
            mainWindow.Show();
            this.Close(); 
        }

        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the blank entry and -1 means nothing is selected. Both of these hide bto
            // and leave the colour fields unchanged.
            if (comboBox1.SelectedIndex > 0)
            {
                bto.Visibility = Visibility.Visible;

                if (comboBox1.SelectedIndex == 1)
                {
                    // Every window alpha is 168 or 191, so the meter window is partly see-through,
                    // while every button alpha is 255, which is opaque.
                    A = 168; R = 0; G = 0; B = 0;//ウィンドウの色
                    bA = 255; bR = 33; bG = 33; bB = 33;//ボタンの色
                }
                else if (comboBox1.SelectedIndex == 2)
                {
                    A = 168; R = 8; G = 154; B = 255;
                    bA = 255; bR = 49; bG = 86; bB = 212;
                }
                else if (comboBox1.SelectedIndex == 3)
                {
                    A = 168; R = 10; G = 236; B = 10;
                    bA = 255; bR = 00; bG = 145; bB = 13;
                }
                else if (comboBox1.SelectedIndex == 4)
                {
                    A = 191; R = 255; G = 139; B = 00;
                    bA = 255; bR = 170; bG = 125; bB = 27;
                }
                else if (comboBox1.SelectedIndex == 5)
                {
                    A = 168; R = 240; G = 117; B = 228;
                    bA = 255; bR = 205; bG = 83; bB = 205;
                }
                else if (comboBox1.SelectedIndex == 6)
                {
                    A = 191; R = 255; G = 26; B = 26;
                    bA = 255; bR = 172; bG = 19; bB = 19;
                }
                else if (comboBox1.SelectedIndex == 7)
                {
                    A = 191; R = 255; G = 243; B = 0;
                    bA = 255; bR = 158; bG = 152; bB = 9;
                }

                // The chosen colours are previewed on this dialog itself: on its background and on
                // both of its buttons.
                SolidColorBrush windowBrush = new SolidColorBrush();
                windowBrush.Color = Color.FromArgb(A, R, G, B);

                SolidColorBrush buttonBrush = new SolidColorBrush();
                buttonBrush.Color = Color.FromArgb(bA, bR, bG, bB);

                this.Background = windowBrush;
                bto.Background = buttonBrush;
                btc.Background = buttonBrush;
            }
            else
            {
                bto.Visibility = Visibility.Hidden;
            }
        }
    }
}
