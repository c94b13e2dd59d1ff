using System.Collections.Generic;
using System.Linq;
using Apps.Localization;
using VisionMaster.AppMainWindow;
using VM.User;
using VM.Utility;
using Xunit;

public class AccessTests
{
    // The settings SaveSoftWareInfo writes; they are put back after the test.
    private static readonly string[] SavedKeys =
    {
        "IsAutoLaunch", "AutoLaunchDelayTime", "FrontendFirst", "IsMaximizedWhenFrontendIndependently",
        "IsAutoLoadPath", "AutoLoadPath", "AutoLoadSolPassword", "AutoLaunchAccess", "AutoLaunchRunState", "IsRunBackground"
    };

    private static List<string> RolesFor(AccessUser user, string techCode, string operatorCode)
    {
        CodeManager.GetInstance().SetTechCode(techCode);
        CodeManager.GetInstance().SetOperatorCode(operatorCode);
        AccessManagerHelper.SetLoginUser(user, true);
        SoftWareData data = new SoftWareData();
        data.InitAccess();
        return data.AccessItems.Cast<string>().ToList();
    }

    // Runs the test body and puts back the login user and the codes.
    private static void KeepingLogin(System.Action body)
    {
        CodeManager manager = CodeManager.GetInstance();
        AccessUser user = manager.GetLoginUser();
        bool techSet = false, operatorSet = false;
        string techCode = "", operatorCode = "";
        manager.GetTechCode(ref techSet, ref techCode);
        manager.GetOperatorCode(ref operatorSet, ref operatorCode);
        try
        {
            body();
        }
        finally
        {
            manager.SetTechCode(techSet ? techCode : "");
            manager.SetOperatorCode(operatorSet ? operatorCode : "");
            AccessManagerHelper.SetLoginUser(user, true);
        }
    }

    [Fact]
    public void InitAccessOffersTheRolesWhoseCodesAreSet()
    {
        KeepingLogin(() =>
        {
            Assert.Equal(new[] { "管理员", "技术员", "操作员" }, RolesFor(AccessUser.Administrator, "t1", "o1"));
            Assert.Equal(new[] { "技术员", "操作员" }, RolesFor(AccessUser.Developer, "t1", "o1"));
            Assert.Equal(new[] { "管理员", "技术员" }, RolesFor(AccessUser.Administrator, "t1", ""));
        });
    }

    [Fact]
    public void RoleChosenInEnglishIsStoredAsInChinese()
    {
        string language = AppLocalizationService.GetLangParm();
        Dictionary<string, string> settings = SavedKeys.ToDictionary(k => k, k => ConfigurationHelper.GetConfig(k));
        KeepingLogin(() =>
        {
            try
            {
                AppLocalizationService.ChangeLanguage("en-us");
                Assert.Equal(new[] { "Administrator", "Technician", "Operator" }, RolesFor(AccessUser.Administrator, "t1", "o1"));

                SoftWareData data = new SoftWareData();
                data.LoadSoftWareInfo();
                data.SelectedAccessValue = "Technician";
                data.SaveSoftWareInfo();
                Assert.Equal(SoftWareData.accessMap["技术员"], ConfigurationHelper.GetConfig("AutoLaunchAccess"));

                data = new SoftWareData();
                data.LoadSoftWareInfo();
                Assert.Equal("Technician", data.SelectedAccessValue);

                AppLocalizationService.ChangeLanguage("zh-cn");
                data.LoadSoftWareInfo();
                Assert.Equal("技术员", data.SelectedAccessValue);
            }
            finally
            {
                AppLocalizationService.ChangeLanguage(language);
                foreach (var pair in settings.Where(p => p.Value != null))
                {
                    ConfigurationHelper.SaveConfig(pair.Key, pair.Value);
                }
            }
        });
    }
}
