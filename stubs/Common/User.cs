// Stand-in for the sign-in (user code) service: roles and access codes kept in memory.
using System;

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
        private string _adminCode = "";
        private string _techCode = "";
        private string _operatorCode = "";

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
        }

        public void SetTechCode(string code)
        {
            _techCode = code ?? "";
        }

        public void SetOperatorCode(string code)
        {
            _operatorCode = code ?? "";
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
