/*
 * Lets the signed-in admin change their own password. Update checks that the two entries match,
 * tests the new one against PASSWORD_STRENGTH_1, hashes both old and new with EncryptSha1, and
 * asks the user management service to apply them. Each outcome is stored in TempData and survives
 * the redirect to Index, which moves it into ViewBag.Message.
 */
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Admin.Models;
using System.Text.RegularExpressions;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    public class UpdatePasswordController : AdminBaseController
    {

        private static readonly string REG_CONTAIN_LOWERCASE_ASSERTION = "(?=.*[a-z])";

        private static readonly string REG_CONTAIN_UPPERCASE_ASSERTION = "(?=.*[A-Z])";

        private static readonly string REG_CONTAIN_DIGIT_ASSERTION = "(?=.*\\d)";

        private static readonly string REG_CONTAIN_SPECIAL_CHAR_ASSERTION = "(?=.*[ !\"#$%&'()*+,-./:;<=>?@\\[\\]\\^_`{|}~])";

        /// <summary>
        /// Four lookaheads require a lowercase letter, an uppercase letter, a digit and a listed
        /// special character, then the whole input must be 10 to 32 characters long. "Abcdefgh1!"
        /// (10 characters) passes, while "Abcdefg1!" (9 characters) fails.
        /// </summary>
        public readonly string PASSWORD_STRENGTH_1 = string.Format("{0}", REG_CONTAIN_LOWERCASE_ASSERTION) + string.Format("{0}", REG_CONTAIN_UPPERCASE_ASSERTION) + string.Format("{0}", REG_CONTAIN_DIGIT_ASSERTION) + string.Format("{0}", REG_CONTAIN_SPECIAL_CHAR_ASSERTION) + "^.{10,32}$";

        public static readonly string PASSWORD_STRENGTH_2 =
            "(?=(.*[a-z]))(?=(.*[A-Z]))(?=(.*\\d))(?=(.*[ !\"#$%&'()*+,-./:;<=>?@\\[\\]\\^_`{|}~]))^.{8,32}$";

        public ActionResult Index(AccountModel model)
        {
            // TempData carries the outcome message across the redirect from Update, and an empty
            // string is used when there is none.
            ViewBag.Message = TempData.ContainsKey("Message") ? TempData["Message"] : string.Empty;
            return View(new AccountModel());
        }

        [HttpPost]
        public ActionResult Update(AccountModel model)
        {
            // An invalid model returns to Index with no message set.
            if (!ModelState.IsValid)
            {
                return RedirectToAction("Index");
            }
            AccountDTO dto = new AccountDTO();
            try
            {
                if (model.NewPassword == model.ConfirmPassword)
                {
                    if (!Test(model.NewPassword))
                    {
                        // Throwing here sends control to the catch below, which shows the password
                        // rule text.
                        throw new UpdatePassNoMarchRuleException();
                    }
                    // The account id comes from the signed-in user, not from the posted form.
                    dto.Id = User.User.UserId;
                    dto.NewPassword = model.NewPassword.EncryptSha1();
                    dto.OldPassword = model.OldPassword.EncryptSha1();
                    if (ServiceManagerFactory.CreateUserManagementService(this.UserGuid).UpdatePassword(dto))
                    {
                        TempData["Message"] = "更新成功";
                    }
                    else
                    {
                        TempData["Message"] = "更新失败";
                    }
                }
                else
                {
                    TempData["Message"] = "两次密码不一致";
                }
            }
            catch (UserNotExistException)
            {
                TempData["Message"] = "密码错误";
            }
            catch (UpdatePassNoMarchRuleException)
            {
                TempData["Message"] =
                    "密码必须满足以下规则：包含大写字母，小写字母，数字，特殊字符，且长度必须大于等于10且小于等于32";
            }

            return RedirectToAction("Index");
        }
        private bool Test(string input)
        {
            // A new Regex is built from the instance pattern on every call.
            Regex regex = new Regex(PASSWORD_STRENGTH_1);
            return regex.IsMatch(input);
        }

        public override string ViewPower => "UpdatePasswords";
    }
}
