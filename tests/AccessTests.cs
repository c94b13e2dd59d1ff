/*
 * Checks which roles the access list offers for a given login user and given tech and operator
 * codes. RolesFor sets both codes and the user through the shared CodeManager, then builds a new
 * SoftWareData and reads its access items. KeepingLogin wraps each test so the shared codes and
 * login user are put back afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using VisionMaster.AppMainWindow;
using VM.User;
using Xunit;

public class AccessTests
{
    /// <summary>
    /// Codes and user are set before InitAccess, so the new SoftWareData builds its list from them.
    /// </summary>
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
        // The flag tells whether a code was set; an unset code is put back as empty.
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
            // A developer login does not get the first role name, even with both codes set.
            Assert.Equal(new[] { "技术员", "操作员" }, RolesFor(AccessUser.Developer, "t1", "o1"));
            Assert.Equal(new[] { "管理员", "技术员" }, RolesFor(AccessUser.Administrator, "t1", ""));
        });
    }
}
