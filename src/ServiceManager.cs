/*
 * Queries, installs and starts a Windows service through ServiceController and a batch script in
 * the Server subfolder of the current working directory. CheckServiceDirectory compares the folder
 * in the service's registry ImagePath with that subfolder, so a caller can tell whether the
 * installed service runs from this copy of the program. Status and start failures are logged and
 * reported as false rather than thrown.
 */
using System;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

namespace VisionMaster
{
    public class ServiceManager
    {
        /// <summary>
        /// 输入服务名，看服务是否存在
        /// </summary>
        /// <param name="serviceName">服务名</param>
        public static bool ServiceIsExisted(string serviceName)
        {
            // Scans every installed service with an exact, case-sensitive name comparison; an
            // empty or unknown name returns false.
            ServiceController[] services = ServiceController.GetServices();
            foreach(ServiceController service in services)
            {
                if(service.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 已安装的服务路径和这次启动路径是否一致
        /// </summary>
        public static bool CheckServiceDirectory(string serviceName)
        {
            // Built from the process working directory, not the executable's location, so the
            // result depends on how the program was started.
            string currentDir = System.IO.Directory.GetCurrentDirectory() + @"\Server";
            //当前服务文件存储位置
            string serviceKeyName = @"SYSTEM\CurrentControlSet\Services\" + serviceName;

            // When the service key does not exist, path stays null and the method returns false.
            // The quote that starts a quoted ImagePath is dropped; what follows its closing quote is
            // cut off with the file name below.
            string path;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(serviceKeyName))
                path = key?.GetValue("ImagePath").ToString().Trim('"');
            // Example: an ImagePath of C:\App\Server\Svc.exe becomes C:\App\Server, which matches
            // when the working directory is C:\App; the comparison is exact, so a difference in
            // letter case or a trailing backslash counts as a mismatch.
            path = path?.Substring(0, path.LastIndexOf('\\'));
            //查询已安装的服务的存储位置
            if (currentDir == path)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 输入服务名，看服务是否在运行中
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns>true为在运行中</returns>
        public static bool ServiceIsRunning(string serviceName)
        {
            ServiceController service = null;
            try
            {
                // Constructing the controller does not look up the service; reading Status does,
                // so an unknown name ends in the catch block and returns false.
                service = new ServiceController(serviceName);
                //判断服务是否是运行状态
                if (service.Status != ServiceControllerStatus.Running &&
                   service.Status != ServiceControllerStatus.StartPending)
                {
                    // A service that is still starting counts as running, so only the other states
                    // reach this return.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.Error(ex.Message);
                return false;
            }
            finally
            {
                // Runs on every path, including the early return inside the try block.
                service?.Close();
            }

            return true;
        }


        public static bool InstallService()
        {
            string batchPath = System.IO.Directory.GetCurrentDirectory();
            batchPath += "\\Server\\ServerInstall.bat";
            string batchWorkingPath = System.IO.Directory.GetCurrentDirectory() + "\\Server";
            // The script runs with the Server folder as its working directory, and the method
            // returns true whatever happens, because ExcuteBat only logs a failure to launch.
            ExcuteBat(batchPath, batchWorkingPath);
            return true;
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName">服务名</param>
        public static bool StartService(string serviceName)
        {
            bool result = true;
            ServiceController service = null;
            try
            {
                service = new ServiceController(serviceName);
                //判断服务是否是运行状态
                if (service.Status != ServiceControllerStatus.Running &&
                   service.Status != ServiceControllerStatus.StartPending)
                {
                    // Start only sends the request and does not wait, so true means the request
                    // was made, not that the service has reached Running.
                    service.Start();
                }        
            }
            catch (Exception ex )
            {
                result = false;
                Apps.Log.LogHelper.Error(ex.Message);
            }
            finally
            {
                service?.Close();
            }

            return result;
        }

        /// <summary>
        /// 执行安装服务的bat文件
        /// </summary>
        /// <param name="fileFullPath">bat文件路径</param>
        /// <param name="workingPath">bat中依赖的安装工具路径</param>
        private static void ExcuteBat(string fileFullPath, string workingPath)
        {
            // 执行安装服务的bat文件 ，如果该服务存在则无法执行，会报错误
            System.Diagnostics.Process process = null;
            try
            {
                process = new System.Diagnostics.Process();
                process.StartInfo.FileName = fileFullPath;
                process.StartInfo.WorkingDirectory = workingPath;
                process.StartInfo.UseShellExecute = false; // 是否使用系统外壳程序启动进程
                process.StartInfo.CreateNoWindow = true; // 不创建窗口
                process.Start();
                // Blocks the calling thread with no timeout until the batch script exits.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.Error("ex.Message :" + ex.StackTrace);
            }
            finally
            {
                process?.Dispose();
            }
        }
    }
}
