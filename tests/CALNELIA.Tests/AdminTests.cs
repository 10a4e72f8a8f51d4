/*
 * Drives the site's Admin area over HTTP, using Browser sessions from the shared SiteFixture; the
 * constructor signs in as the administrator. Helpers create users, roles, depts and titles by
 * posting forms. They then find each new record's Guid by scanning the listing's table rows for
 * its unique name, so each test works on records of its own. Role powers and user bindings are set
 * by PUT with hand-built JSON, and a page counts as refused when the last response is a 401 or
 * landed on the login page. Tests that change shared state, a setting value or the administrator's
 * password, put it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>
    /// The Admin area over HTTP: users, roles, depts, titles, settings, configuration, residence
    /// addresses, physical-exam limits, the audit log and changing one's own password.
    /// </summary>
    [Collection("site")]
    public class AdminTests
    {
        /// <summary>
        /// Matches a Guid in 8-4-4-4-12 hex form as capture group 1; RowId, PowerIdFor and the
        /// Match checks on power ids all read that group.
        /// </summary>
        private const string G = "([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})";
        /// <summary>
        /// Used for every created user and as the administrator's temporary password; it must pass
        /// the site's password rules, since the password test expects the change to it to succeed.
        /// </summary>
        private const string StrongPassword = "Strong#Pass2024";
        private readonly SiteFixture _site;
        private readonly Browser _admin;

        public AdminTests(SiteFixture site)
        {
            _site = site;
            // xUnit builds a new instance of the class for each test, so each test gets its own
            // signed-in administrator session.
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Prefix plus the first 8 hex digits of a new Guid, e.g. "u" with "3f2a9c01..." gives
        /// "u3f2a9c01". The name stays unique across runs, so RowId and the Contains checks can't
        /// hit rows left by earlier tests.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>The id in the first link to /{action}/{id} in the table row that shows text.</summary>
        private static string RowId(string page, string text, string action)
        {
            // Splitting at each "<tr" leaves one row's markup per piece, and the first piece
            // holding the text wins. The text must therefore appear nowhere earlier on the page,
            // which is why callers pass Unique names.
            var row = page.Split(new[] { "<tr" }, StringSplitOptions.None).FirstOrDefault(r => r.Contains(text));
            Assert.True(row != null, $"no row with {text}");
            // For action "Edit" this matches "/Edit/" followed by a Guid; group 1 is only the
            // Guid.
            var m = Regex.Match(row, "/" + action + "/" + G);
            Assert.True(m.Success, $"no {action} link in the row of {text}");
            return m.Groups[1].Value;
        }

        /// <summary>
        /// A missing power shows either as a 401 status or as a last response whose request path is
        /// the login page.
        /// </summary>
        private static bool Refused(Browser b) =>
            b.Last.StatusCode == HttpStatusCode.Unauthorized || b.Last.RequestMessage.RequestUri.AbsolutePath.Contains("/Account/Login");

        /// <summary>
        /// User creation needs a TitleId, so a fresh title is created and its id is read from its
        /// Edit link in the title list.
        /// </summary>
        private string TitleId()
        {
            var name = Unique("职位");
            _admin.Post("Admin/Title/Create", Form("Name", name, "Description", "测试"), "Admin/Title");
            return RowId(_admin.Get("Admin/Title"), name, "Edit");
        }

        private string CreateUser(string userName, string password = StrongPassword)
        {
            // The user is created active, with the given password, so that _site.Open can sign in
            // with it.
            var page = _admin.Post("Admin/User/Create", Form("UserName", userName, "Name", userName + "姓名", "Email", userName + "@example.com",
                "Password", password, "TitleId", TitleId(), "IsActived", "true"));
            // Checked here because a failed create would otherwise show only later, as RowId
            // finding no row.
            Assert.Contains("新建成功", page);
            return RowId(_admin.Get("Admin/User"), userName, "Edit");
        }

        private string CreateRole(string name)
        {
            Assert.Contains("新建成功", _admin.Post("Admin/Role/Create", Form("Name", name)));
            return RowId(_admin.Get("Admin/Role"), name, "Edit");
        }

        private string CreateDept(string name)
        {
            // Code reuses the unique name, so it doesn't clash with depts made by other tests.
            Assert.Contains("新建成功", _admin.Post("Admin/Dept/Create", Form("Name", name, "Code", name, "SortIndex", "1", "DeptType", "0", "Description", "测试部门")));
            return RowId(_admin.Get("Admin/Dept"), name, "Edit");
        }

        /// <summary>The power that opens the page at url (the menu of the role powers page links it).</summary>
        private string PowerIdFor(string roleId, string url)
        {
            var page = _admin.Get("Admin/Role/Powers/" + roleId);
            // Finds the checkbox whose label is followed by a span of class "url" that contains
            // url. The \b makes "/Title" match "/Title" but not "/Titles", and group 1 is the
            // checkbox value, the power's Guid.
            var m = Regex.Match(page, "value=\"" + G + "\"[^>]*>[^<]*</label>\\s*<span class=\"url\">[^<]*" + Regex.Escape(url) + "\\b");
            Assert.True(m.Success, "no menu for " + url);
            return m.Groups[1].Value;
        }

        /// <summary>
        /// Sends {"Id":id,"Users":[userId],"Binding":true|false}. bool.ToString gives "True", which
        /// is lowered to the JSON literal; controller is "Role" or "Dept".
        /// </summary>
        private string Bind(string controller, string id, string userId, bool binding) =>
            _admin.Send(HttpMethod.Put, $"Admin/{controller}/UpdateUser", $"{{\"Id\":\"{id}\",\"Users\":[\"{userId}\"],\"Binding\":{binding.ToString().ToLower()}}}");

        /// <summary>
        /// Same JSON pattern: Status true grants the power to the role, and false takes it away.
        /// </summary>
        private string SetPower(string roleId, string powerId, bool status) =>
            _admin.Send(HttpMethod.Put, "Admin/Role/UpdatePower", $"{{\"RoleId\":\"{roleId}\",\"PowerIds\":[\"{powerId}\"],\"Status\":{status.ToString().ToLower()}}}");

        [Fact]
        public void A_page_opens_only_after_the_users_role_gets_its_power()
        {
            var userName = Unique("u");
            var userId = CreateUser(userName);
            var roleId = CreateRole(Unique("角色"));
            Assert.Contains("添加成功", Bind("Role", roleId, userId, true));

            // The same session is reused after the power is granted, so the test also shows that
            // powers are checked on each request, not only at sign-in.
            var user = _site.Open(userName, StrongPassword);
            user.Get("Admin/Title");
            Assert.True(Refused(user), "the title page opened without its power");
            user.Get("Cache/Search?pattern=*");
            Assert.True(Refused(user), "the cache keys were listed without the System_Admin power");
            user.Post("Admin/ResidenceAddressManage/SaveResidenceCity", Form("ParentName", Unique("市"), "Values", "甲县"), "Admin/ResidenceAddressManage/ResidenceCityList");
            Assert.True(Refused(user), "residence counties were saved without the ConfigView power");

            // Only the title page's power is granted; the cache and residence pages stay refused.
            Assert.Contains("添加成功", SetPower(roleId, PowerIdFor(roleId, "/Title"), true));
            Assert.Contains("职位管理", user.Get("Admin/Title"));
            Assert.Equal(HttpStatusCode.OK, user.Last.StatusCode);
        }

        [Fact]
        public void Users_are_edited_disabled_enabled_reset_and_deleted()
        {
            var userName = Unique("u");
            var id = CreateUser(userName);
            Assert.Contains(userName + "姓名", _admin.Get("Admin/User/View/" + id));

            var edited = _admin.Post("Admin/User/Edit", Form("Id", id, "UserName", userName, "Name", "改名" + userName, "Email", "x@example.com",
                "TitleId", TitleId(), "IsActived", "true"), "Admin/User/Edit/" + id);
            Assert.Contains("更新成功", edited);
            Assert.Contains("改名" + userName, _admin.Get("Admin/User"));

            // Delete only shows a confirmation page; DoDelete disables the user, and StartUp
            // enables it again.
            Assert.Contains("禁用用户", _admin.Get("Admin/User/Delete/" + id));
            _admin.Post("Admin/User/DoDelete/" + id, Form(), "Admin/User/Delete/" + id);
            // _site.Open() with no arguments gives a session that isn't signed in, so SignIn tries
            // the credentials afresh.
            Assert.Contains("用户名或密码错误", _site.Open().SignIn(userName, StrongPassword));
            _admin.Get("Admin/User/StartUp/" + id);
            Assert.DoesNotContain("用户名或密码错误", _site.Open().SignIn(userName, StrongPassword));

            Assert.Contains("密码重置成功", _admin.Post("Admin/User/ResetPassword/" + id, Form(), "Admin/User"));
            // After the reset the old password is refused; the new password isn't read by the
            // test.
            Assert.Contains("用户名或密码错误", _site.Open().SignIn(userName, StrongPassword));

            // DeletedUser and DoDeletedUser remove the user for good, so the name disappears from
            // the page it lands on.
            Assert.Contains("删除用户", _admin.Get("Admin/User/DeletedUser/" + id));
            Assert.DoesNotContain(userName, _admin.Post("Admin/User/DoDeletedUser/" + id, Form(), "Admin/User/DeletedUser/" + id));
        }

        [Fact]
        public void Roles_are_created_edited_and_get_powers_and_users()
        {
            var name = Unique("角色");
            var roleId = CreateRole(name);
            Assert.Contains(name, _admin.Get("Admin/Role/Edit/" + roleId));
            var page = _admin.Post("Admin/Role/Update", Form("Id", roleId, "Name", name + "改"));
            Assert.Contains("修改成功", page);
            Assert.Contains(name + "改", page);

            var powerId = PowerIdFor(roleId, "/Dept");
            Assert.Contains("添加成功", SetPower(roleId, powerId, true));
            // powerId goes into the pattern as it is; a Guid has no regex metacharacters that
            // matter outside a character class.
            Assert.Matches("value=\"" + powerId + "\" checked", _admin.Get("Admin/Role/Powers/" + roleId));
            Assert.Contains("取消成功", SetPower(roleId, powerId, false));

            var userName = Unique("u");
            var userId = CreateUser(userName);
            Assert.Contains("添加成功", Bind("Role", roleId, userId, true));
            // On the users page, class "in" marks users bound to the role or dept and "out" marks
            // the others, as the dept test checks before binding.
            Assert.Matches("class=\"in\">" + userName + "姓名", _admin.Get("Admin/Role/Users/" + roleId));
            Assert.Contains("取消成功", Bind("Role", roleId, userId, false));
            Assert.DoesNotContain("class=\"in\">" + userName, _admin.Get("Admin/Role/Users/" + roleId));
        }

        [Fact]
        public void Depts_are_created_edited_and_get_users()
        {
            var name = Unique("部门");
            var id = CreateDept(name);
            var edited = _admin.Post("Admin/Dept/Edit", Form("Id", id, "Name", name + "改", "Code", name, "SortIndex", "2", "DeptType", "1", "Description", "改过"), "Admin/Dept/Edit/" + id);
            Assert.Contains("更新成功", edited);
            Assert.Contains("改过", _admin.Get("Admin/Dept/View/" + id));

            var userName = Unique("u");
            var userId = CreateUser(userName);
            Assert.Contains("class=\"out\">" + userName + "姓名", _admin.Get("Admin/Dept/Users/" + id));
            Assert.Contains("添加成功", Bind("Dept", id, userId, true));
            Assert.Contains("class=\"in\">" + userName + "姓名", _admin.Get("Admin/Dept/Users/" + id));
        }

        /// <summary>
        /// A user already bound to one dept isn't offered on another dept's users page at all, not
        /// even as "out".
        /// </summary>
        [Fact]
        public void Only_users_without_a_dept_can_be_bound_to_a_dept()
        {
            var first = CreateDept(Unique("部门"));
            var second = CreateDept(Unique("部门"));
            var userName = Unique("u");
            Assert.Contains("添加成功", Bind("Dept", first, CreateUser(userName), true));
            var page = _admin.Get("Admin/Dept/Users/" + second);
            Assert.DoesNotContain(userName + "姓名", page);
        }

        [Fact]
        public void Titles_are_created_edited_and_deleted()
        {
            var name = Unique("职位");
            Assert.Contains("新建成功", _admin.Post("Admin/Title/Create", Form("Name", name, "Description", "描述"), "Admin/Title"));
            var id = RowId(_admin.Get("Admin/Title"), name, "Edit");
            var page = _admin.Post("Admin/Title/Edit", Form("Id", id, "Name", name + "改", "Description", "新描述"), "Admin/Title/Edit/" + id);
            Assert.Contains("更新成功", page);
            Assert.Contains(name + "改", page);
            page = _admin.Post("Admin/Title/Delete/" + id, Form(), "Admin/Title");
            Assert.Contains("删除成功", page);
            Assert.DoesNotContain(name, page);
        }

        [Fact]
        public void A_setting_value_is_edited_and_listed()
        {
            // The loop picks the first setting whose edit page has a textarea, so settings with
            // other editors are skipped.
            var list = _admin.Get("Admin/Setting");
            // the first setting whose edit page has a text value
            foreach (Match link in Regex.Matches(list, "/Admin/Setting/Edit/(\\d+)"))
            {
                var edit = _admin.Get(link.Value.TrimStart('/'));
                if (!edit.Contains("<textarea")) continue;
                // Reads a hidden input whose attributes come in the order name, type, value, and
                // HTML-decodes it so the form posts back the raw text. A missing field gives "",
                // because a failed match's group value is empty.
                string Field(string n) => WebUtility.HtmlDecode(Regex.Match(edit, "name=\"" + n + "\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value);
                var value = Unique("值");
                string Save(string v) => _admin.Post("Admin/Setting/Edit", Form("Id", link.Groups[1].Value, "Key", Field("Key"), "Title", Field("Title"),
                    "Type", Field("Type"), "Description", Field("Description"), "Value", v), link.Value.TrimStart('/'));
                // The edited value must show on the page the post ends on.
                Assert.Contains(value, Save(value));
                // the setting is read by other pages: give it its value back
                Save(WebUtility.HtmlDecode(Regex.Match(edit, "<textarea[^>]*>\\s*([^<]*)</textarea>").Groups[1].Value));
                return;
            }
            Assert.Fail("no text setting listed");
        }

        [Fact]
        public void Settings_follow_their_permission_rules()
        {
            // Enable_Debug is sensitive: shown to the administrator (who holds SensitiveSetting),
            // and while it is false the DB_* logging switches are left out.
            var list = _admin.Get("Admin/Setting");
            Assert.Contains("Enable_Debug", list);
            Assert.DoesNotContain(">DB_EnableDbTransactionLog<", list);

            // A user whose role holds only the setting page's power sees no sensitive setting.
            var userName = Unique("u");
            var userId = CreateUser(userName);
            var roleId = CreateRole(Unique("角色"));
            // The bind result isn't asserted here; a failed bind would surface as the setting page
            // being refused.
            Bind("Role", roleId, userId, true);
            Assert.Contains("添加成功", SetPower(roleId, PowerIdFor(roleId, "/Setting"), true));
            var page = _site.Open(userName, StrongPassword).Get("Admin/Setting");
            Assert.Contains("系统设置", page);
            Assert.DoesNotContain("Enable_Debug", page);
        }

        [Fact]
        public void A_configuration_value_is_added_and_deleted()
        {
            var value = Unique("单位");
            var page = _admin.Post("Admin/Config/Add", Form("Enum", "Organize", "Value", value, "Text", value + "文字"));
            Assert.Contains(value + "文字", page);
            // Both calls use the same URL: a GET is answered 404, so only the POST deletes the
            // entry.
            var delete = $"Admin/Config/Delete?group=Organize&value={Uri.EscapeDataString(value)}&text={Uri.EscapeDataString(value + "文字")}";
            _admin.Get(delete);
            Assert.Equal(HttpStatusCode.NotFound, _admin.Last.StatusCode);
            // After the POST the page lands on the Organize group's edit page, which must no
            // longer list the value.
            page = _admin.Post(delete, Form(), "Admin/Config/Edit?group=Organize");
            Assert.Contains("配置项：单位", page);
            Assert.DoesNotContain(value, page);
        }

        [Fact]
        public void A_test_doctor_added_on_the_config_page_is_answered_to_the_lab_clients()
        {
            var name = Unique("医生");
            Assert.Contains("配置项：检验医生", _admin.Post("Admin/Config/Add", Form("Enum", "TestDoctors", "Value", name, "Text", name)));
            // The API is posted an empty JSON object and must answer the new doctor's name in a
            // DoctorName field.
            Assert.Contains("{\"DoctorName\":\"" + name + "\"", _admin.Send(HttpMethod.Post, "api/TestDoctor/GetTestDoctors", "{}"));
        }

        [Fact]
        public void Residence_counties_of_a_city_are_saved()
        {
            var city = Unique("市");
            // Values holds one county per line; the page shows them separated by whitespace, in
            // the order given.
            var page = _admin.Post("Admin/ResidenceAddressManage/SaveResidenceCity", Form("ParentName", city, "Values", "甲县\n乙县"));
            Assert.Contains(city, page);
            Assert.Matches("甲县\\s+乙县", page);
            Assert.Contains("乙县", _admin.Get("Admin/ResidenceAddressManage/ResidenceCountyList"));
        }

        [Fact]
        public void Physical_exam_limits_are_added_and_deleted()
        {
            // A pulse limit for Gender 1 covering 216 to 721 months of age, i.e. 18 years to 60
            // years and 1 month.
            var page = _admin.Post("Admin/PhysicalExamsLimit/Add", Form("ItemName", "Pulse", "Gender", "1", "MinAgeMonth", "216", "MaxAgeMonth", "721",
                "MinValue", "61", "MaxValue", "99", "ContrelFlag", "0", "OverContrelFlag", "2", "Updated", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.Contains("体检限值：脉搏", page);
            Assert.Contains("216 - 721", page);
            // The "216 - 721" text the page shows for the age range marks the row, and RowId reads
            // the row's Delete link.
            var id = RowId(page, "216 - 721", "Delete");
            page = _admin.Post($"Admin/PhysicalExamsLimit/Delete/{id}?item=Pulse", Form(), "Admin/PhysicalExamsLimit/Edit?group=Pulse");
            Assert.DoesNotContain("216 - 721", page);
        }

        [Fact]
        public void The_audit_log_search_lists_the_entries_of_the_type_and_keyword()
        {
            // entries are written by the business areas through SysOptionLogService, as here
            var keyword = Unique("k");
            // Log entries are written through the service directly, since the test needs entries
            // with a known keyword and type.
            var service = CALNELIA.Service.ServiceManagerFactory.CreateSysOptionLogService(Guid.Empty);
            foreach (var type in new[] { CALNELIA.Utility.Enum.SysOptionLogTypeEnum.PersonalInfo, CALNELIA.Utility.Enum.SysOptionLogTypeEnum.PlasmaStatusHandle })
            {
                var dto = service.GetLogOptionDto(type);
                dto.LogContent = keyword + " " + type;
                service.CreateSysOptionLog(dto);
            }
            // Both entries share the unique keyword and differ only in type, so a total of exactly
            // one proves the search filters on type as well as keyword.
            var page = _admin.Get($"Admin/SysOptionLog?Keyword={keyword}&LogType=PersonalInfo&Offset=0&Limit=20");
            Assert.Equal(HttpStatusCode.OK, _admin.Last.StatusCode);
            Assert.Contains(keyword + " PersonalInfo", page);
            Assert.DoesNotContain(keyword + " PlasmaStatusHandle", page);
            Assert.Contains("共 1 条", page);
        }

        [Fact]
        public void Own_password_is_changed_only_to_a_strong_one()
        {
            // Uses a session of its own; the rejected weak password leaves the old one in force,
            // so the second Update still passes AdminPassword as the old password.
            var admin = _site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
            string Update(string oldPassword, string newPassword) =>
                admin.Post("Admin/UpdatePassword/Update", Form("OldPassword", oldPassword, "NewPassword", newPassword, "ConfirmPassword", newPassword));
            Assert.Contains("密码必须满足以下规则", Update(SiteFixture.AdminPassword, "weakpass"));
            Assert.Contains("更新成功", Update(SiteFixture.AdminPassword, StrongPassword));
            try
            {
                Assert.DoesNotContain("用户名或密码错误", _site.Open().SignIn(SiteFixture.Admin, StrongPassword));
                Assert.Contains("用户名或密码错误", _site.Open().SignIn(SiteFixture.Admin, SiteFixture.AdminPassword));
            }
            finally
            {
                // Runs even when the sign-in checks fail; otherwise the constructor of every later
                // test would fail to sign in with AdminPassword.
                Assert.Contains("更新成功", Update(StrongPassword, SiteFixture.AdminPassword));
            }
        }
    }
}
