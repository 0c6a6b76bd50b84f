/*
 * Starts or stops the updater Windows service and launches jsonrw.exe from the wizard's folder.
 * Each service method returns true at once when the service is already in the wanted state;
 * otherwise it requests the change and waits up to one minute. Any exception, such as a service
 * that is not installed, gives false.
 */
using System;

using System.Diagnostics;

using System.ServiceProcess;

namespace qua_setting_wiz
{
    internal class AgentServiceController{

		public static string AGENT_SERVICE_NAME = "quaservice";
		public static string UPDATER_SERVICE_NAME = "quaupdservice";


        /// <summary>
        /// GetDirectoryName returns the folder with no trailing separator, so RunQuaUI adds the
        /// backslash itself.
        /// </summary>
        public string QuauiFolderWithoutYen = "";
		public AgentServiceController()
		{
            QuauiFolderWithoutYen = System.IO.Path.GetDirectoryName(
                System.Windows.Forms.Application.ExecutablePath);
        }

		public bool RunQuaUI()
        {
            Process.Start(QuauiFolderWithoutYen + "\\jsonrw.exe");

            return true;
		}

		public bool StartService_QUAUPDSERVICE()
		{

			try
			{
				using (ServiceController service = new ServiceController(UPDATER_SERVICE_NAME))
				{
					// Paused and the pending states all fall here, so a paused service is neither
					// started nor stopped.
					if (service.Status != ServiceControllerStatus.Running &&
						service.Status != ServiceControllerStatus.Stopped)
					{
						//サービスの状態が切り替え中の場合はFalseを返す
						return false;
					}

					if (service.Status == ServiceControllerStatus.Running)
					{
						//起動済みの場合は何もしない
						return true;
					}
					else
					{
						//サービスの起動
						service.Start();
						// A timeout makes WaitForStatus throw, so false is returned although the
						// start was already requested.
						service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 1, 0));
					}
					return true;
				}

			}
			catch (Exception)
			{
				return false;

			}

		}



		public bool StopService_QUAUPDSERVICE()
		{

			try
			{
				using (ServiceController service = new ServiceController(UPDATER_SERVICE_NAME))
				{
					if (service.Status != ServiceControllerStatus.Running &&
						 service.Status != ServiceControllerStatus.Stopped)
					{
						//サービスの状態が切り替え中の場合はFalseを返す
						return false;
					}

					if (service.Status == ServiceControllerStatus.Stopped)
					{
						//停止済みの場合は何もしない
						return true;
					}
					else
					{
						//サービスの停止
						service.Stop();

						service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 1, 0));

					}
					return true;
				}

			}
			catch (Exception)
			{
				return false;

			}

		}
	}//class
}//namespace
