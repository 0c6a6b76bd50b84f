/*
 * Chooses a settings JSON path and opens MainWindow only when that file exists and
 * ParseQuaSettingWizJson accepts it; otherwise it calls RunQuaUI and shuts down. The parsed
 * PageOrder and the path travel to later code through a MyDataContext stored in Application
 * properties.
 */
using System.Windows;
using System.IO;

namespace qua_setting_wiz
{
    public partial class App : Application
    {
        MyDataContext mydc;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // コマンドライン引数を取得する
            string s_file = "";
            //	コマンドライン引数がなければ設定ファイルの置かれているべき場所を指定する
            if (e.Args.Length == 0)
            {
                s_file = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "/qua_setting_wiz.json";
            }
			//	コマンドライン引数があればそのファイルを設定ファイルとして扱う
            if (e.Args.Length != 0)
            {
                // Only the first argument is used; any further arguments are ignored.
                s_file = e.Args[0];
            }

			//	指定値設定ファイルがなければメイン画面を表示する
			bool b_exist_file = System.IO.File.Exists(s_file);
			if (!b_exist_file )
			{
                AgentServiceController controller = new AgentServiceController();
                controller.RunQuaUI();
                Application.Current.Shutdown();
				// Shutdown does not end this handler, so the return stops StartupUri from being
				// set.
				return;
			}

			//	設定ファイルを解析する
			PageOrder po = new PageOrder();
			if (!po.ParseQuaSettingWizJson(s_file))
			{
                AgentServiceController controller = new AgentServiceController();
                controller.RunQuaUI();
                Application.Current.Shutdown();
				return;
			}
			mydc = new MyDataContext();
            // The object is stored before its fields are filled, but readers get the same
            // instance, so the later assignments are visible to them.
            Application.Current.Properties["MyDataContext"] = mydc;

			mydc.qua_setting_wiz_json_path = s_file;
			mydc.po = po;
			//	設定ファイルを解析できたときだけメイン画面を開く
			StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);

		}
    }
}
