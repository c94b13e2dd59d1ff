// Stand-in for the sign-in (user code) service: the access codes kept in the program's settings, the logged-in role per run.
using System;
using VM.Utility;

namespace VM.User
{
    public enum AccessUser
    {
        None,
        Administrator,
        Developer,
        Operator,
        TechOperater,
        Admin = Administrator,
        Tech = Developer,
        Operater = Operator
    }

    public class CodeManager
    {
        private static readonly CodeManager _instance = new CodeManager();
        private AccessUser _loginUser = AccessUser.Administrator;
        private string _adminCode = ConfigurationHelper.GetConfig("AdminCode") ?? "";
        private string _techCode = ConfigurationHelper.GetConfig("TechCode") ?? "";
        private string _operatorCode = ConfigurationHelper.GetConfig("OperatorCode") ?? "";

        public Func<bool, AccessUser, bool> OnAccessEnableCallBack;

        public static CodeManager Instance
        {
            get { return _instance; }
        }

        public static CodeManager GetInstance()
        {
            return _instance;
        }

        public AccessUser GetLoginUser()
        {
            return _loginUser;
        }

        internal void SetLoginUser(AccessUser user)
        {
            _loginUser = user;
        }

        public void GetAdminCode(ref bool isSet, ref string code)
        {
            isSet = _adminCode != "";
            code = _adminCode;
        }

        public void GetTechCode(ref bool isSet, ref string code)
        {
            isSet = _techCode != "";
            code = _techCode;
        }

        public void GetOperatorCode(ref bool isSet, ref string code)
        {
            isSet = _operatorCode != "";
            code = _operatorCode;
        }

        public void SetAdminCode(string code)
        {
            _adminCode = code ?? "";
            ConfigurationHelper.SaveConfig("AdminCode", _adminCode);
        }

        public void SetTechCode(string code)
        {
            _techCode = code ?? "";
            ConfigurationHelper.SaveConfig("TechCode", _techCode);
        }

        public void SetOperatorCode(string code)
        {
            _operatorCode = code ?? "";
            ConfigurationHelper.SaveConfig("OperatorCode", _operatorCode);
        }
    }

    public static class AccessManagerHelper
    {
        public static void SetLoginUser(AccessUser user, bool enable)
        {
            CodeManager.Instance.SetLoginUser(user);
            CodeManager.Instance.OnAccessEnableCallBack?.Invoke(enable, user);
        }
    }
}
