/*
 * Keeps the application to one running instance: startup tries to take a named system mutex
 * without waiting, shuts down if another process holds it, and otherwise opens the main window.
 */
using System.Threading;
using System.Windows;

namespace WRecG
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private static Mutex _mutex = null;

        void StartupHandler(object sender, StartupEventArgs e)
        {
            _mutex = new Mutex(false, "jp.wellafen.WRecG");
            if (!_mutex.WaitOne(0, false))
            {
                _mutex.Close();
                _mutex = null;
                Shutdown();
                return;
            }

            View.MainWindow win = new View.MainWindow();
            win.Show();
        }

        void ExitHandler(object sender, ExitEventArgs e)
        {
            // Null here means startup did not get the mutex and already closed it, so there is
            // nothing to release.
            if (_mutex == null)
            {
                return;
            }

            _mutex.ReleaseMutex();
            _mutex.Close();
            _mutex = null;
        }
    }
}
