/*
 * Allows only one running copy. Application_Startup_1 tries to take a named mutex without waiting
 * and shuts the new process down if another process holds it. Application_Exit_1 releases the
 * mutex only in the process that took it.
 */
using System.Windows;
using System.Threading;

namespace CPUメーター
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>

    public partial class App : Application
    {
        private Mutex mutex = new Mutex(false, "AppName");

        private void Application_Startup_1(object sender, StartupEventArgs e)
        {
            //多重起動禁止処理
            if (!mutex.WaitOne(0, false))//mutexはグローバルロックで、WaitOneでロック
            {
                mutex.Close();//Mutexオブジェクトを解放
                // Setting the field to null makes Application_Exit_1 skip ReleaseMutex, which
                // would throw here because this process never owned the mutex.
                mutex = null;//強制的に解放
                Shutdown();//アプリを強制終了
            }
        }

        private void Application_Exit_1(object sender, ExitEventArgs e)
        {
            //アプリケーションが終了する前に発生
            if (mutex != null)
            {
                mutex.ReleaseMutex();//Mutexを開放
                mutex.Close();//Mutexオブジェクトを開放
            }
        }
    }
}
