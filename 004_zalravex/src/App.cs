/*
 * Starts the tray-resident application and allows only one running instance, using a named mutex
 * as the lock. OnStartup tries to take the mutex without waiting; if another process already holds
 * it, the method logs and shows an error box, sets _mutex to null and shuts down. Otherwise it
 * writes the pid file, switches to explicit shutdown so the process lives without a visible
 * window, and creates the tray icon. OnExit releases and closes the mutex only when this instance
 * owns it, then disposes the icon.
 */
using System.Windows;

namespace zalravex
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : System.Windows.Application
    {
        // *********************************************
        // Control of start
        // *********************************************
        private static System.Threading.Mutex _mutex;

        // *********************************************
        // タスクトレイクラス
        // *********************************************
        NotifyIconWrapper notifyIcon;

        // *********************************************
        // Instance variables
        // *********************************************
        private Logger logger;


        // *********************************************
        // Override
        // *********************************************
        protected override void OnStartup(StartupEventArgs e)
        {
            Label label = new Label();
            this.logger = Logger.getInstance();

            // 二重起動チェック
            _mutex = new System.Threading.Mutex(false, Label.CHECK_NAME);
            // A zero timeout makes WaitOne return at once; false means another process already
            // holds the mutex named by Label.CHECK_NAME.
            if (_mutex.WaitOne(0, false) == false)
            {
                logger.error(Label.DOUBLE_STARTUP_ERR);
                System.Windows.Forms.MessageBox.Show(
                    Label.DOUBLE_STARTUP_ERR,
                    Label.SOLUTION_NAME,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error
                );
                _mutex.Close();
                // A null _mutex tells OnExit that this instance never owned the lock.
                _mutex = null;
                this.Shutdown();
                return;
            }

            // pidファイルの出力
            this.logger.savePid();

            base.OnStartup(e);
            // ウインドウが非表示でも終了しないように変更
            this.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

            // Create NoticyIcon object
            this.notifyIcon = new NotifyIconWrapper();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // A second instance reaches OnExit with _mutex null, and ReleaseMutex on a mutex it
            // does not own would throw.
            if (_mutex == null) return;
            _mutex.ReleaseMutex();
            _mutex.Close();
            _mutex = null;

            base.OnExit(e);

            // Release NotifyIcon
            this.notifyIcon.Dispose();
        }
    }
}
