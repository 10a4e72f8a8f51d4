/*
 * Supplies Razor views with dropdown data, small HTML fragments and display strings. Most helpers
 * follow one path: create a service through ServiceManagerFactory on each call, project its DTOs
 * into SelectListItem value/text pairs, optionally put a placeholder option first, and wrap the
 * result in a SelectList whose selected value is matched against each item's Value text. Markup
 * helpers build tags with TagBuilder or HtmlEncode-escaped strings and return MvcHtmlString so
 * Razor writes them without encoding them again. The only state kept between calls is a static
 * cached flag for collect-date formatting, re-read from the setting service once more than ten
 * minutes have passed. Everything else is read fresh, so each helper call on a page costs its own
 * service query.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using Microsoft.Ajax.Utilities;
using CALNELIA.Database;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Service.Interface;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Infrastructure.Enum;
using CALNELIA.Web.Models;
using Exception = System.Exception;
using SettingKeyEnum = CALNELIA.Utility.Enum.SettingKeyEnum;

namespace CALNELIA.Web.Infrastructure
{
    public static class HtmlHelperExtentions
    {
        #region Public
        /// <summary>
        /// Text goes into the markup twice, as visible content and in data-clipboard-text, and icon
        /// goes into the class name fa-{icon}. HttpUtility.HtmlEncode also escapes the single
        /// quote, so a value cannot close the single-quoted attributes. With the defaults,
        /// IconSpan("A&amp;B") gives a span holding A&amp;amp;B followed by a hidden fa-copy icon
        /// that carries the same encoded text.
        /// </summary>
        public static MvcHtmlString IconSpan(this HtmlHelper helper, string text, string icon = "copy")
        {
            return
                MvcHtmlString.Create(
                    $"<span>{HttpUtility.HtmlEncode(text)}<i class='fa fa-{HttpUtility.HtmlEncode(icon)}' style='visibility: hidden;cursor:pointer;' data-clipboard-text='{HttpUtility.HtmlEncode(text)}'></i></span>");
        }

        #region 获取页面下拉框容器
        /// <summary>
        /// 获取选项列表,默认处理按钮项
        /// </summary> 
        public static SelectList TitleItems(this HtmlHelper helper, string selectedValue = "")
        {
            // No placeholder entry is added, so unless selectedValue matches an item the browser
            // shows the first title as chosen.
            var service = ServiceManagerFactory.CreateTitleService(Guid.Empty);
            var list = from e in service.GetAllTitles()
                       select new SelectListItem
                       {
                           Value = e.Id.ToString(),
                           Text = e.Name,
                       };
            // SelectList marks the item whose Value equals selectedValue, and Value is
            // Guid.ToString(), so the caller has to pass the id in its standard hyphenated
            // 36-character form.
            SelectList selectList = new SelectList(list, "Value", "Text", selectedValue);
            return selectList;
        }

        /// <summary>
        /// 获取选项列表,默认处理按钮项
        /// </summary> 
        public static SelectList DeptItems(this HtmlHelper helper, string selectedValue = "", string excluedValue = "")
        {
            // The placeholder comes first and has an empty value, so submitting without a choice
            // posts an empty string.
            List<SelectListItem> deptList = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    Value = "",
                    Text = "--请选择--"
                }
            };
            Guid ID;
            // When excluedValue is empty or not a Guid, TryParse fails and leaves ID as
            // Guid.Empty, and that value is still passed to GetAllDeptsWithoutChildren.
            Guid.TryParse(excluedValue, out ID);

            var service = ServiceManagerFactory.CreateDeptService(Guid.Empty);
            // The Where also drops the excluded department itself by comparing lowercase id text.
            // When excluedValue is null the right side is null, Equals returns false for every
            // department, and nothing is dropped.
            var list = from e in service.GetAllDeptsWithoutChildren(ID).Where(d => !d.Id.ToString().ToLowerInvariant().Equals(excluedValue?.ToLowerInvariant()))
                       select new SelectListItem
                       {
                           Value = e.Id.ToString(),
                           Text = e.Name,
                       };
            // Concat keeps the placeholder ahead of the departments. The service call has already
            // run, but the Where and the projection only run when the SelectList is enumerated
            // during rendering.
            SelectList selectList = new SelectList(deptList.Concat(list), "Value", "Text", selectedValue);
            return selectList;
        }

        #endregion

        #region 个人资料

        public static ResidenceModel GetResidence(this HtmlHelper helper, Guid archiveId)
        {
            // The DTO goes straight to ModelTransfer.ResidenceTransfer, so what happens for an
            // unknown archive id depends on those two calls.
            ResidenceDTO dto = ServiceManagerFactory.CreateArchiveService().GetResidence(archiveId);
            return ModelTransfer.ResidenceTransfer(dto);
        }
        #endregion

        #region 获取物料类别列表
        public static SelectList CategoryItems(this HtmlHelper helper, string selectedValue = "", string excluedValue = "")
        {

            // Same shape as DeptItems without the children filter: an empty-valued placeholder,
            // then every category except the one whose id text matches excluedValue, ignoring
            // case.
            List<SelectListItem> deptList = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                    Value = "",
                    Text = "--请选择--"
                }
            };
            var service = ServiceManagerFactory.CreateCategoryService();
            var list = from e in service.GetCategories().Where(d => !d.Id.ToString().ToLowerInvariant().Equals(excluedValue?.ToLowerInvariant()))
                       select new SelectListItem
                       {
                           Value = e.Id.ToString(),
                           Text = e.Name
                       };
            SelectList selectList = new SelectList(deptList.Concat(list), "Value", "Text", selectedValue);
            return selectList;
        }
        #endregion

        #region 获取物料厂商列表


        public static SelectList ProviderItems(this HtmlHelper helper, string selectedValue = "", string excluedValue = "")
        {
            List<SelectListItem> deptList = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                     // This placeholder uses the text of Guid.Empty as its value instead of an
                     // empty string, so choosing it posts a value that parses as a Guid.
                     Value = Guid.Empty.ToString(),
                     Text = "--请选择--"
                }
            };
            var service = ServiceManagerFactory.CreateProducerService();
            // The exclusion rule matches DeptItems: ids are compared as lowercase text, and a null
            // excluedValue keeps every producer.
            var list = from e in service.GetProducers().Where(d => !d.Id.ToString().ToLowerInvariant().Equals(excluedValue?.ToLowerInvariant()))
                       select new SelectListItem
                       {
                           Value = e.Id.ToString(),
                           Text = e.Name
                       };
            SelectList selectList = new SelectList(deptList.Concat(list), "Value", "Text", selectedValue);
            return selectList;
        }
        #endregion

        #region 获取疫苗列表
        public static SelectList VaccineItems(this HtmlHelper helper, string selectedValue = "", string excluedValue = "")
        {
            List<SelectListItem> deptList = new List<SelectListItem>()
            {
                new SelectListItem()
                {
                     // The placeholder's Value is null here, unlike the empty string used by the
                     // other lists in this class.
                     Value = null,
                     Text = "--请选择--"
                }
            };
            var service = ServiceManagerFactory.CreateVaccineService();
            var list = from e in service.GetAllVaccines()
                       select new SelectListItem
                       {
                           Value = e.Id.ToString(),
                           Text = e.Name
                       };
            SelectList selectList = new SelectList(deptList.Concat(list), "Value", "Text", selectedValue);
            return selectList;
        }
        #endregion


        public static bool HasPower(this HtmlHelper helper, string powerName, Guid userId)
        {
            // The user's full power list is fetched on every call, and the result is true only if
            // some power's Name equals powerName exactly. String == is ordinal and case-sensitive,
            // so "Edit" does not match "edit". An empty list yields false.
            var powerService = ServiceManagerFactory.CreatePowerService();
            var powerList = powerService.GetUserPowers(userId);
            return powerList.FirstOrDefault(p => p.Name == powerName) != null;
        }




        #region 获取枚举类型下拉框
        public static SelectList EnumItems(this HtmlHelper helper, Type enumType, int selectedValue = 0, bool hasEmptyOption = true, params int[] exclude)
        {

            // Each item holds the numeric value as text and the display text from the EnumValue
            // extension, so the posted value is the number. For example, a member Active = 2 posts
            // "2".
            IList<SelectListItem> itemList = new List<SelectListItem>();
            // one item a value: members that name the same value are one choice
            var values = System.Enum.GetValues(enumType).Cast<object>().Distinct();
            foreach (var value in values)
            {
                // Unboxing with (int) requires enumType to have int as its underlying type; an
                // enum backed by long or byte throws InvalidCastException here.
                var intValue = (int)value;
                // Because exclude is a params array it is empty, not null, when omitted; the null
                // check only covers an explicit null argument.
                if (exclude == null || !exclude.Contains(intValue))
                {
                    var listItem = new SelectListItem() { Text = ((System.Enum)value).EnumValue(), Value = (intValue).ToString() };
                    itemList.Add(listItem);
                }
            }

            SelectList list;
            // selectedValue is compared as text. The default 0 therefore preselects a member whose
            // value is 0 if the enum has one. Otherwise no item is marked and the browser shows
            // the placeholder, whose empty value never equals "0".
            if (hasEmptyOption)
            {
                var defaultList = new List<SelectListItem>()
                           {
                             new SelectListItem()
                             {
                                 Value =string.Empty,
                                 Text = "--请选择--"
                             }
                           };
                list = new SelectList(defaultList.Concat(itemList), "Value", "Text", selectedValue.ToString());
            }
            else
            {
                list = new SelectList(itemList, "Value", "Text", selectedValue.ToString());
            }
            return list;

        }
        #endregion
        #region 获取物料编号的列表
        public static SelectList InventoryItems(this HtmlHelper helper, string goodsName, string repositoryName,
            string defaultText = "--请选择--", string defaultValue = "", bool isfromCreate = false)
        {
            var inventoryservice = ServiceManagerFactory.CreateInventoryService();
            var goodsItem = new List<SelectListItem>();
            // A blank defaultText means no leading option at all; otherwise defaultValue and
            // defaultText form the first entry.
            if (!defaultText.IsNullOrWhiteSpace())
            {
                goodsItem.Add(new SelectListItem()
                {
                    Value = defaultValue,
                    Text = defaultText
                });
            }
            IList<SelectListItem>  goodsbatchlist = new List<SelectListItem>();

            if (isfromCreate == true) //该出库单在新增出库详情时调用，需要排除出库数量超过当前库存量的情况
            {
                // Both branches map inventory details to the detail id and "group name-batch"
                // text, for example group "Bag" with batch "B01" gives "Bag-B01". They differ only
                // in which service query supplies the details.
                var list = from e in inventoryservice.GetInventoryDetailByGoodsAndRepositoryName(goodsName, repositoryName)
                           select new SelectListItem
                           {
                               Value = e.Id.ToString(),
                               Text = $"{e.Goods.GoodsGroup.Name}-{e.Batch}"
                           };
                // ToList runs the projection here, so a missing Goods or GoodsGroup surfaces as an
                // exception in this helper. goodsbatchlist can also be read twice below without
                // querying again.
                goodsbatchlist = list as IList<SelectListItem> ?? list.ToList();
            }
            else
            {
                var list = from e in inventoryservice.GetFormerInventoryDetailByGoodsAndRepositoryName(goodsName, repositoryName)
                           select new SelectListItem
                           {
                               Value = e.Id.ToString(),
                               Text = $"{e.Goods.GoodsGroup.Name}-{e.Batch}"
                           };
                goodsbatchlist = list as IList<SelectListItem> ?? list.ToList();
            }

            // The setting is read on every call. Because == binds tighter than &, the condition
            // below is goodssetting combined with isfromCreate, and both bools are evaluated.
            var goodssetting = ServiceManagerFactory.CreateSettingService().GetBoolValue(SettingKeyEnum.InventoryConsumeFromOldToNew);
            if (goodssetting & isfromCreate == true)  //物料的设置是先进先出并且 该出库单在新增出库详情时调用，需要排除出库数量超过当前库存量的情况
            { //按照现在的业务需求，先进先出无需选择批次号，只需默认选择序列第一的批次号即可
                // With batches A then B, the result is A, A, B: the placeholder is replaced by a
                // copy of the first batch, which also stays in the batch list. With no batches,
                // the single leading entry has null Value and Text.
                goodsItem.Clear();
                goodsItem.Add(new SelectListItem()
                {
                    Value = goodsbatchlist.FirstOrDefault()?.Value,
                    Text = goodsbatchlist.FirstOrDefault()?.Text

                });
            }

            // No selected value is passed, so the browser shows the first entry. That is the
            // placeholder, or the first batch in the old-to-new create case.
            SelectList selectList =
                new SelectList(goodsItem.Concat(goodsbatchlist), "Value", "Text");

            return selectList;
        }
        #endregion

        #region 根据物料名称 库房名称获取物料厂商列表
        public static SelectList ProducerItems(this HtmlHelper helper, string goodsName, string repositoryName)
        {
            // Each option is one inventory detail, with the detail id as Value and the producer
            // name as Text. A producer with several matching details therefore appears several
            // times.
            List<SelectListItem> producerList = new List<SelectListItem>();
            var inventoryservice = ServiceManagerFactory.CreateInventoryService();
            // deptList stays empty and only feeds Concat, so this list has no placeholder option.
            List<SelectListItem> deptList = new List<SelectListItem>();
            // Any exception from the query, the projection or a missing Goods or Producer returns
            // null instead of a list, so views must handle a null SelectList.
            try
            {
                var list = from e in inventoryservice.GetInventoryDetailByGoodsAndRepositoryName(goodsName, repositoryName)
                           select new SelectListItem
                           {
                               Value = e.Id.ToString(),
                               Text = e.Goods.Producer.Name
                           };
                producerList = list as List<SelectListItem> ?? list.ToList();

                SelectList selectList = new SelectList(deptList.Concat(producerList), "Value", "Text");
                return selectList;
            }
            catch (Exception) { return null; }
        }
        #endregion

        #region 根据库房名称获取物料编号的列表
        public static SelectList InventoryItemsByRepositoryName(this HtmlHelper helper, string repositoryName,
                       string defaultText = "--请选择--", string defaultValue = "")
        {
            var inventoryservice = ServiceManagerFactory.CreateInventoryService();
            List<SelectListItem> goodsList = new List<SelectListItem>();
            if (!defaultText.IsNullOrWhiteSpace())
            {
                goodsList.Add(new SelectListItem()
                {
                    Value = defaultValue,
                    Text = defaultText
                });
            }
            // Text is only the batch number, so goods sharing a batch look alike in the list.
            // Value, the detail id, still tells them apart when posted.
            var list = from e in inventoryservice.GetInventoryDetailByRepositoryName(repositoryName)
                       select new SelectListItem
                       {
                           Value = e.Id.ToString(),
                           Text = $"{e.Batch}"
                       };
            IList<SelectListItem> goodsbatchlist = list as IList<SelectListItem> ?? list.ToList();
            SelectList selectList =
                new SelectList(goodsList.Concat(goodsbatchlist), "Value", "Text");
            return selectList;
        }
        #endregion

        public static SelectList InjectRepositoryInBillNumItems(this HtmlHelper helper, string repositoryName, string defaultText = "--请选择--", string defaultValue = "")
        {
            var inventoryservice = ServiceManagerFactory.CreateRepositoryInService();
            List<SelectListItem> goodsList = new List<SelectListItem>();
            if (!defaultText.IsNullOrWhiteSpace())
            {
                goodsList.Add(new SelectListItem()
                {
                    Value = defaultValue,
                    Text = defaultText
                });
            }
            // Each inbound record of the repository becomes one option with its bill number text
            // as both Value and Text, so the form posts the bill number itself.
            var list = from e in inventoryservice.GetRepositoryInByRepositoryName(repositoryName)
                       select new SelectListItem
                       {
                           Value = e.BillNum.ToString(),
                           Text = e.BillNum.ToString()
                       };
            IList<SelectListItem> goodsbatchlist = list as IList<SelectListItem> ?? list.ToList();
            SelectList selectList =
                new SelectList(goodsList.Concat(goodsbatchlist), "Value", "Text");
            return selectList;
        }
        /// <summary>
        /// 获取选项列表
        /// </summary>
        /// <param name="group">配置组名称</param>
        /// <param name="selectedValue">默认选中</param>
        /// <returns></returns>
        public static SelectList ConfigurationItems(this HtmlHelper helper, string group, string selectedValue = "", List<string> excluedValue = null, string defaultText = "--请选择--",
                       string defaultValue = "")
        {
            var goodsItem = new List<SelectListItem>();
            if (!defaultText.IsNullOrWhiteSpace())
            {
                goodsItem.Add(new SelectListItem()
                {
                    Value = defaultValue,
                    Text = defaultText,
                });
            }
            var service = ServiceManagerFactory.CreateConfigurationService();
            // Value and Text come straight from the group's configuration entries, in the order
            // the service returns them.
            var list = from e in service.GetConfiguratuinByGroup(@group)
                       select new SelectListItem
                       {
                           Value = e.Value,
                           Text = e.Text,
                       };
            var goodsbatchlist = list as IList<SelectListItem> ?? list.ToList();

            // Selection resolves by Value first, then by Text, so a caller may pass either form:
            // for an entry with Value "1" and Text "Male", both "1" and "Male" select "1". A blank
            // selectedValue keeps this initial item, whose Value can match a placeholder with the
            // same defaultValue. An unmatched value leaves selected null and nothing marked.
            var selected = new SelectListItem() { Value = selectedValue, Text = selectedValue };
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                selected = goodsbatchlist.FirstOrDefault(d => d.Value == selectedValue);
                if (selected == null)
                    selected = goodsbatchlist.FirstOrDefault(d => d.Text == selectedValue);
            }

            SelectList selectList =
                new SelectList(goodsItem.Concat(goodsbatchlist), "Value", "Text", selected?.Value);
            return selectList;
        }
        /// <summary>
        /// 获取表列名
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="tableColumnInfo">格式：表名.列名</param>
        /// <returns></returns>
        public static SelectList TableDataItem(this HtmlHelper helper, string tableColumnInfo)
        {
            var goodsItem = new List<SelectListItem>();
            // The list starts as an empty SelectList, so input without exactly three dot-separated
            // parts returns it unchanged. A null tableColumnInfo throws at Split.
            var selectList = new SelectList(new List<string>());
            var tableColumn = tableColumnInfo.Split('.');
            // The expected shape is database.table.column: "Db.Orders.Status" splits into three
            // parts, while "Orders.Status" has two and returns the empty list.
            if (tableColumn.Length == 3)
            {
                var dbName = tableColumn[0];
                var tableName = tableColumn[1];
                var columnName = tableColumn[2];
                var service = ServiceManagerFactory.CreateReportDataService();
                // Each value returned for the column becomes both Value and Text. goodsItem is
                // empty, so there is no placeholder and nothing is preselected.
                var list = from e in service.GetTableColumnData(dbName, tableName, columnName)
                           select new SelectListItem
                           {
                               Value = e,
                               Text = e,
                           };
                var goodsbatchlist = list as IList<SelectListItem> ?? list.ToList();

                selectList =
                    new SelectList(goodsItem.Concat(goodsbatchlist), "Value", "Text");
            }
            return selectList;
        }
        public static SelectList ConfigurationItemsJustRegistUse(this HtmlHelper helper, string group, string selectedValue = "", string defaultText = "--请选择--",
                      string defaultValue = "")
        {
            var service = ServiceManagerFactory.CreateConfigurationService();
            // Unlike ConfigurationItems, Value is set to the entry's Text, so the form posts the
            // display text, and selectedValue is matched only against that text.
            var list = from e in service.GetConfiguratuinByGroup(@group)
                       select new SelectListItem
                       {
                           Value = e.Text,
                           Text = e.Text,
                       };
            var goodsbatchlist = list as IList<SelectListItem> ?? list.ToList();
            var goodsItem = new List<SelectListItem>();
            if (!defaultText.IsNullOrWhiteSpace())
            {
                goodsItem.Add(new SelectListItem()
                {
                    Value = defaultValue,
                    Text = defaultText,
                });
            }
            var selected = new SelectListItem() { Value = selectedValue, Text = selectedValue };
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                // A non-blank selectedValue that no entry carries leaves selected null and marks
                // nothing. A blank one keeps the initial item and can select a placeholder with
                // the same defaultValue.
                selected = goodsbatchlist.FirstOrDefault(d => d.Value == selectedValue);
            }
            SelectList selectList =
                new SelectList(goodsItem.Concat(goodsbatchlist), "Value", "Text", selected?.Value);
            return selectList;
        }
        public static IList<ConfigurationDTO> ConfigurationItems2(this HtmlHelper helper, string group)
        {
            var service = ServiceManagerFactory.CreateConfigurationService();
            // The configuration DTOs are returned exactly as the service lists them, for views
            // that need more than a value/text pair.
            var list = service.GetConfiguratuinByGroup(group);
            return list;
        }

        /// <summary>
        /// 获取系统设置项
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dto">优先取站点条线层级数值</param>
        /// <returns></returns>
        public static string Setting(this HtmlHelper helper, SettingKeyEnum key, SettingDTO dto = null)
        {
            var service = ServiceManagerFactory.CreateSettingService();
            // The key is passed as its enum member name, and dto is forwarded unchanged to
            // GetStringValue.
            string value = service.GetStringValue(key.ToString(), dto);
            return value;
        }
        public static int SettingIntValue(this HtmlHelper helper, SettingKeyEnum key)
        {
            var service = ServiceManagerFactory.CreateSettingService();
            // This is the integer counterpart, also keyed by the enum member name; it takes no
            // dto.
            int value = service.GetIntValue(key.ToString());
            return value;
        }
        public static bool EnableSetting(this HtmlHelper helper, SettingKeyEnum key)
        {
            var service = ServiceManagerFactory.CreateSettingService();
            // Calls the GetBoolValue overload that takes only the key. SettingBoolValue below uses
            // the overload that also takes a dto.
            bool value = service.GetBoolValue(key);
            return value;
        }
        public static bool SettingBoolValue(this HtmlHelper helper, SettingKeyEnum key, SettingDTO dto = null)
        {
            var service = ServiceManagerFactory.CreateSettingService();
            bool value = service.GetBoolValue(key, dto);
            return value;
        }
        #region 文本元素控件
        public static MvcHtmlString SpanFor<TModel, TProperty>(this HtmlHelper<TModel> helper,
            Expression<Func<TModel, TProperty>> expression, object htmlAttributes = null)
        {
            // The expression is compiled on every call and run against ViewData.Model. If the
            // model is null and the expression reads a member, the delegate throws
            // NullReferenceException.
            var func = expression.Compile();
            TProperty value = func(helper.ViewData.Model);

            TagBuilder span = new TagBuilder("span");
            // RouteValueDictionary turns the anonymous object's properties into attributes under
            // their exact names. Underscores are not turned into dashes, unlike with
            // HtmlHelper.AnonymousObjectToHtmlAttributes further down.
            span.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            // A null value leaves the span empty instead of calling ToString on null. SetInnerText
            // HTML-encodes whatever text is set.
            if (value != null)
            {
                span.SetInnerText(value.ToString());
            }
            return MvcHtmlString.Create(span.ToString());
        }

        public static MvcHtmlString Span(this HtmlHelper helper, string value = "", object htmlAttributes = null)
        {
            TagBuilder span = new TagBuilder("span");
            span.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            // SetInnerText encodes the value; with the default empty string the span renders
            // empty.
            span.SetInnerText(value);
            return MvcHtmlString.Create(span.ToString());
        }
        #endregion

        #region 文件上传
        public static MvcHtmlString File(this HtmlHelper helper, object htmlAttributes = null, bool multiple = false)
        {
            TagBuilder span = new TagBuilder("input");
            // type is set before merging, and MergeAttributes does not replace existing keys.
            // htmlAttributes can therefore add attributes but cannot change type or the multiple
            // flag.
            span.Attributes.Add("type", "file");
            if (multiple)
            {
                span.Attributes.Add("multiple", "multiple");
            }
            span.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            return MvcHtmlString.Create(span.ToString());
        }

        public static MvcHtmlString Button(this HtmlHelper helper, string text = "按钮文字", object htmlAttributes = null)
        {
            TagBuilder wrapper = new TagBuilder("button");
            // The label is encoded by SetInnerText. No type attribute is set, so by HTML rules the
            // button acts as a submit button inside a form unless htmlAttributes supplies a type.
            wrapper.SetInnerText(text);
            wrapper.MergeAttributes(new RouteValueDictionary(htmlAttributes));
            return MvcHtmlString.Create(wrapper.ToString());
        }

        #endregion

        public static MvcHtmlString HiddenFor(this HtmlHelper helper, string name = "", string value = "")
        {
            TagBuilder input = new TagBuilder("input");
            input.Attributes.Add("type", "hidden");

            // name is reused verbatim as id, without the template prefix or the dot-to-underscore
            // change that GenerateId applies elsewhere. TagBuilder encodes the attribute values.
            input.Attributes.Add("name", name);
            input.Attributes.Add("id", name);
            input.Attributes.Add("value", value);

            return MvcHtmlString.Create(input.ToString());
        }

        /// <summary>
        /// 获取用于Dictionary的数据集
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ConfigurationItemsDic(this HtmlHelper helper, string group)
        {
            var service = ServiceManagerFactory.CreateConfigurationService();
            IList<ConfigurationDTO> list = service.GetConfiguratuinByGroup(group);

            var result = new Dictionary<string, string>();

            // The first entry for each Value wins: entries ("A","x") and ("A","y") give {A: x}. An
            // entry with a null Value makes ContainsKey throw ArgumentNullException.
            foreach (var d in list)
            {
                if (!result.ContainsKey(d.Value))
                    result.Add(d.Value, d.Text);
            }

            return result;
        }
        /// <summary>
        /// 获取用于Dictionary的数据集
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="groupStart"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ConfigurationItemsDicWithGroupStart(this HtmlHelper helper, string groupStart)
        {
            var service = ServiceManagerFactory.CreateConfigurationService();
            IList<ConfigurationDTO> list = service.GetConfiguratuinByGroupStart(groupStart);

            var result = new Dictionary<string, string>();

            // Same first-wins de-duplication as ConfigurationItemsDic, applied to every entry the
            // prefix lookup returns.
            foreach (var d in list)
            {
                if (!result.ContainsKey(d.Value))
                    result.Add(d.Value, d.Text);
            }

            return result;
        }

        /// <summary>
        /// 获取单选选项列表
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="group"></param>
        /// <param name="defaultText"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string ConfigurationItemsOption(this HtmlHelper helper, string group, string defaultText = "--请选择--",
            string defaultValue = "", bool showDefault = true)
        {
            var service = ServiceManagerFactory.CreateConfigurationService();
            IList<ConfigurationDTO> list = service.GetConfiguratuinByGroup(group);
            // The result is a plain string of option tags, not MvcHtmlString, so Razor's @ would
            // encode it again. A view has to write it raw, for example through Html.Raw, inside
            // its own select.
            StringBuilder builder = new StringBuilder();
            // showDefault alone controls the leading option, so an empty defaultText still yields
            // an option with an empty label.
            if (showDefault)
                builder.Append($"<option value='{HttpUtility.HtmlEncode(defaultValue)}'>{HttpUtility.HtmlEncode(defaultText)}</option>");
            foreach (var d in list)
            {
                // No option is marked selected. Values and texts are HTML-encoded, including
                // single quotes, which keeps them inside the single-quoted value attribute.
                builder.Append($"<option value='{HttpUtility.HtmlEncode(d.Value)}'>{HttpUtility.HtmlEncode(d.Text)}</option>");
            }
            return builder.ToString();
        }
        /// <summary>
        /// 获取单选年份选项列表
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="defaultYear"></param>
        /// <param name="preYear"></param>
        /// <returns></returns>
        public static string WarehouseOutYearOption(this HtmlHelper helper, string defaultYear,string preYear)
        {
            // Emits exactly two options, defaultYear first, with no selected mark, so the browser
            // shows defaultYear; passing the same year twice gives two identical options. Like
            // ConfigurationItemsOption, the plain string needs raw output.
            StringBuilder builder = new StringBuilder();
            builder.Append($"<option value='{HttpUtility.HtmlEncode(defaultYear)}'>{HttpUtility.HtmlEncode(defaultYear)}</option>");
            builder.Append($"<option value='{HttpUtility.HtmlEncode(preYear)}'>{HttpUtility.HtmlEncode(preYear)}</option>");
            return builder.ToString();
        }
        #region ViewEditor Template

        /// <summary>
        /// Returns an HTML Text input bound to a DataList.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="htmlHelper">The HTML helper instance that this method extends.</param> 
        /// <param name="expression">The lambda expression of property.</param>
        /// <param name="dataListItems">Items to put in the DataList.</param>
        /// <param name="htmlAttributes">
        /// HTML attributes to load into the resulting Input element.
        /// </param>
        /// <returns>
        /// The Text HTML element.
        /// </returns> 
        public static MvcHtmlString DataListInputFor<TModel, TProperty>(
          this HtmlHelper<TModel> htmlHelper,
          Expression<Func<TModel, TProperty>> expression,
          IEnumerable<string> dataListItems,
          object htmlAttributes = null, object value = null, bool removeMetadata = false)
        {
            //---- Get metadata / validation information
            if (expression == null)
                throw new ArgumentNullException("expression");
            ModelMetadata metadata = ModelMetadata.FromLambdaExpression<TModel, TProperty>(expression, htmlHelper.ViewData);
            string expressionText = ExpressionHelper.GetExpressionText(expression);
            // fullName adds any TemplateInfo prefix, so inside an editor template for Address, m
            // => m.City gives Address.City. An empty result, such as for m => m with no prefix,
            // throws.
            string fullName = htmlHelper.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldName(expressionText);
            if (string.IsNullOrEmpty(fullName))
                throw new ArgumentException("name");

            //---- Render the DataList tag
            TagBuilder dataList = new TagBuilder("datalist");
            TagBuilder txtBox = new TagBuilder("input");

            // The model value is written first unless removeMetadata is set. A non-empty explicit
            // value then overwrites it through the indexer, so the explicit value takes priority.
            if (!removeMetadata)
            {
                if (metadata?.Model != null)
                    txtBox.Attributes.Add("value", metadata.Model.ToString());
            }
            if (!string.IsNullOrEmpty(value?.ToString()))
                txtBox.Attributes["value"] = value.ToString();

            // Validation data attributes are merged before name and list are assigned through the
            // indexer, which overwrites any key of the same name.
            if (metadata != null)
                txtBox.MergeAttributes(htmlHelper.GetUnobtrusiveValidationAttributes(expressionText, metadata));

            //---- Merge UI, Ajax and html attributes
            dataList.GenerateId($"datalist_{fullName}");
            txtBox.GenerateId(fullName);
            txtBox.Attributes["name"] = fullName;
            txtBox.Attributes["list"] = dataList.Attributes["id"];
            // htmlAttributes merge last without replacing, so they can add attributes such as
            // class but cannot change value, id, name or list set above.
            txtBox.MergeAttributes(HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes));

            //---- Generate the list and the TextBox tags
            var options = new StringBuilder();
            foreach (var item in dataListItems)
            {
                // Each item becomes an option with only a value attribute, encoded by TagBuilder.
                // The input suggests these values but still accepts any typed text.
                TagBuilder option = new TagBuilder("option");
                option.Attributes["value"] = item;
                options.Append(option);
            }
            dataList.InnerHtml = options.ToString();

            var returnValue = new StringBuilder();
            // The input is written before the datalist, and both are returned together as one
            // unencoded fragment.
            returnValue.AppendLine(txtBox.ToString());
            returnValue.AppendLine(dataList.ToString());

            return new MvcHtmlString(returnValue.ToString());
        }

        public static MvcHtmlString VueDropdownListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, IEnumerable<SelectListItem> list, string selectedValue = "", string optionLabel = "--请选择--", object htmlAttributes = null, Dictionary<string, string> customAttributes = null)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");
            // htmlAttributes pass through AnonymousObjectToHtmlAttributes, which turns underscores
            // into dashes, so new { data_id = 1 } becomes data-id. Names a C# property cannot
            // spell, such as ones containing ':' or '@', go through customAttributes instead.
            ModelMetadata metadata = ModelMetadata.FromLambdaExpression<TModel, TProperty>(expression, htmlHelper.ViewData);
            string expressionText = ExpressionHelper.GetExpressionText(expression);
            return CustomDropdownList(htmlHelper, metadata, expressionText, optionLabel, list, selectedValue,
                HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes), customAttributes);

        }

        public static MvcHtmlString VueTextBoxFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression, object htmlAttributes = null, Dictionary<string, string> customAttributes = null)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");
            // Same path for a text input; the model metadata is passed on so the current value and
            // the validation attributes are rendered.
            ModelMetadata metadata = ModelMetadata.FromLambdaExpression<TModel, TProperty>(expression, htmlHelper.ViewData);
            string expressionText = ExpressionHelper.GetExpressionText(expression);
            return CustomTextBox(htmlHelper, metadata, expressionText,
                HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes), customAttributes);

        }

        public static MvcHtmlString VueTextBox(this HtmlHelper htmlHelper, string name, object value=null, object htmlAttributes = null, Dictionary<string, string> customAttributes = null)
        {

            // With no metadata the box gets no model value and no validation attributes. Its value
            // comes only from htmlAttributes or the value argument, and name is still expanded
            // with the template prefix.
            return CustomTextBox(htmlHelper, null, name,
                HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes), customAttributes,value);

        }

        private static MvcHtmlString CustomTextBox(this HtmlHelper htmlHelper, ModelMetadata metadata,
            string name, IDictionary<string, object> htmlAttributes, Dictionary<string, string> customAttributes = null, object value=null)
        {
            //---- Get metadata / validation information
            string fullName = htmlHelper.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldName(name);
            if (string.IsNullOrEmpty(fullName))
                throw new ArgumentException("name");

            //---- Build the input tag
            TagBuilder tagBuilder = new TagBuilder("input");
            // name is added before htmlAttributes are merged, so a name inside htmlAttributes is
            // ignored.
            tagBuilder.Attributes.Add("name", fullName);
            tagBuilder.MergeAttributes(htmlAttributes);

            if (metadata?.Model != null)
            {
                // The value is chosen in order of priority: the htmlAttributes value, then the
                // model value, then a non-empty value argument. Each later source removes the
                // earlier one first, and Remove on a missing key does nothing.
                tagBuilder.Attributes.Remove("value");
                tagBuilder.Attributes.Add("value", metadata.Model.ToString());
            }
            if (!string.IsNullOrEmpty(value?.ToString()))
            {
                tagBuilder.Attributes.Remove("value");
                tagBuilder.Attributes.Add("value", value.ToString());
            }

            if (tagBuilder.Attributes.ContainsKey("value"))
            {
                var valueText = tagBuilder.Attributes["value"].ToString();
                // A resulting "0" is dropped so the box renders empty: an int model of 0 gives no
                // value attribute, while 10 keeps "10". A "0" passed explicitly is cleared as
                // well.
                if (valueText == "0")
                {
                    tagBuilder.Attributes.Remove("value");
                }
            }

            // Validation attributes merge without replacing keys already set.
            if (metadata != null)
                tagBuilder.MergeAttributes(htmlHelper.GetUnobtrusiveValidationAttributes(name, metadata));

            if (customAttributes != null)
            {
                foreach (string key in customAttributes.Keys)
                {
                    // Attributes.Add throws ArgumentException when the key already exists, so
                    // customAttributes cannot repeat name, value or any merged key. Keys are added
                    // verbatim, so characters such as ':' and '@' are kept.
                    tagBuilder.Attributes.Add(key, customAttributes[key]);
                }
            }

            // TagRenderMode.Normal writes the input with an explicit closing tag.
            return MvcHtmlString.Create(tagBuilder.ToString(TagRenderMode.Normal));
        }

        private static MvcHtmlString CustomDropdownList(this HtmlHelper htmlHelper, ModelMetadata metadata, 
            string name, string optionLabel, IEnumerable<SelectListItem> list, string selectedValue,
            IDictionary<string, object> htmlAttributes, Dictionary<string, string> customAttributes = null)
        {
            //---- Get metadata / validation information
            string fullName = htmlHelper.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldName(name);
            if (string.IsNullOrEmpty(fullName))
                throw new ArgumentException("name");

            //---- Build the select tag
            TagBuilder tagBuilder = new TagBuilder("select");
            if (htmlAttributes.ContainsKey("name"))
            {
                // An explicit name in htmlAttributes replaces the prefixed fullName. Its value
                // must be a string, because the cast throws InvalidCastException for any other
                // type.
                tagBuilder.Attributes.Add("name", (string)htmlAttributes.FirstOrDefault(e => e.Key == "name").Value);
            }
            else
            {
                tagBuilder.Attributes.Add("name", fullName);
            }

            // Merging does not replace existing keys, so the name chosen above stays.
            tagBuilder.MergeAttributes(htmlAttributes);
            tagBuilder.MergeAttributes(htmlHelper.GetUnobtrusiveValidationAttributes(name, metadata));

            if (customAttributes != null)
            {
                foreach (string key in customAttributes.Keys)
                {
                    // As in CustomTextBox, Add throws on a key that is already present, such as
                    // name.
                    tagBuilder.Attributes.Add(key, customAttributes[key]);
                }
            }

            StringBuilder options = new StringBuilder();
            // A null optionLabel omits the empty first option; an empty string still renders one,
            // with no label.
            if (optionLabel != null) options = options.Append($"<option value=''>{HttpUtility.HtmlEncode(optionLabel)}</option>");
            foreach (var item in list)
            {
                // Selection uses ordinal string equality with selectedValue and ignores each
                // item's Selected flag. For example, items "1" and "2" with selectedValue "2" mark
                // only the second, and a preselected SelectList marks nothing here unless
                // selectedValue repeats that value.
                if (item.Value == selectedValue)
                {
                    options.Append($"<option value='{HttpUtility.HtmlEncode(item?.Value)}' selected>{HttpUtility.HtmlEncode(item?.Text)}</option>");
                }
                else
                {
                    options.Append($"<option value='{HttpUtility.HtmlEncode(item?.Value)}'>{HttpUtility.HtmlEncode(item?.Text)}</option>");
                }
            }
            tagBuilder.InnerHtml = options.ToString();
            var value = MvcHtmlString.Create(tagBuilder.ToString(TagRenderMode.Normal));
            return value;
        }
        #endregion

        #region 获取部门

        public static MvcHtmlString DeptName(this HtmlHelper helper, Guid? deptId)
        {
            // A null id, or any failure of the department lookup, yields the fixed fallback text.
            // A null department also fails, when its Name is read inside the try. Names that are
            // found are HTML-encoded.
            if (deptId == null)
                return new MvcHtmlString("未知部门");
            try
            {
                var dept = ServiceManagerFactory.CreateDeptService().GetDept(deptId.Value);
                return new MvcHtmlString(HttpUtility.HtmlEncode(dept.Name));
            }
            catch (Exception ex)
            {
                return new MvcHtmlString("未知部门");
            }
        }
        #endregion

        #region 获取浆站名
        public static MvcHtmlString StationName(this HtmlHelper helper)
        {
            try
            {
                // The last station record the service returns is used. An empty result makes
                // stationInfo null, reading StationName throws, and the catch returns the fallback
                // text.
                var stationInfo = ServiceManagerFactory.CreateStationInfoService().GetStationInfo().LastOrDefault();
                return new MvcHtmlString(HttpUtility.HtmlEncode(stationInfo.StationName));
            }
            catch (Exception ex)
            {
                return new MvcHtmlString("未知浆站");
            }
        }
        #endregion
        #endregion

        public static SelectList RepositoryItems(this HtmlHelper helper, bool excluedMain = true, string selectedValue = "", Guid? UserId = null)
        {
            string defaultText = "--请选择--";
            string defaultValue = "";
            // The mode is an integer setting read by the key's description text and compared with
            // InventoryDataPower values. A value that matches none of the three branches leaves
            // the list empty, without even a placeholder.
            var setting = ServiceManagerFactory.CreateSettingService().GetIntValue(SettingKeyEnum.InventoryDataPowerLimitation.ToDescription());
            var repositoryList = new List<SelectListItem>();

            if (setting == (int)InventoryDataPower.AllData)//全部数据查看(含管理员)
            {
                // excluedMain filters out repositories flagged IsMain. The placeholder is inserted
                // at index 0 after the list is built, so it stays first.
                var list = from e in excluedMain ? ServiceManagerFactory.CreateRepositoryService().GetRepositories().Where(r => !r.IsMain) : ServiceManagerFactory.CreateRepositoryService().GetRepositories()
                           select new SelectListItem
                           {
                               Value = e.Id.ToString(),
                               Text = e.Name,
                           };
                repositoryList = list.ToList();

                repositoryList.Insert(0, new SelectListItem()
                {
                    Value = defaultValue,
                    Text = defaultText
                });
            }

            // The department modes run only when a UserId is given; without one the result is an
            // empty list. The user's last listed department is the one used.
            if (setting == (int)InventoryDataPower.DeptData && UserId != null)    //本部门数据查看
            {
                try
                {
                    var user = ServiceManagerFactory.CreateUserManagementService().GetUserById((Guid)UserId);
                    var dept = user.Depts.LastOrDefault();
                    if (dept != null)
                    {
                        var list = from e in excluedMain ? ServiceManagerFactory.CreateRepositoryService().GetRepositories().Where(r => !r.IsMain && r.DeptId == dept.Id) : ServiceManagerFactory.CreateRepositoryService().GetRepositories().Where(r => r.DeptId == dept.Id)
                                   select new SelectListItem
                                   {
                                       Value = e.Id.ToString(),
                                       Text = e.Name,
                                   };
                        repositoryList = list.ToList();

                        repositoryList.Insert(0, new SelectListItem()
                        {
                            Value = defaultValue,
                            Text = defaultText
                        });
                    }
                    else
                    {
                        repositoryList.Insert(0, new SelectListItem()
                        {
                            Value = defaultValue,
                            Text = defaultText
                        });
                    }
                }
                catch (UserNotExistException ex)
                {
                    // Only UserNotExistException is caught, which leaves a list holding just the
                    // placeholder; any other exception propagates to the view.
                    repositoryList.Insert(0, new SelectListItem()
                    {
                        Value = defaultValue,
                        Text = defaultText
                    });
                }
            }
            if (setting == (int)InventoryDataPower.DeptTreeData && UserId != null)  //本部门及子部门数据查看
            {
                try
                {
                    var user = ServiceManagerFactory.CreateUserManagementService().GetUserById((Guid)UserId);
                    var dept = user.Depts.LastOrDefault();
                    IList<DeptDTO> deptall = ServiceManagerFactory.CreateDeptService().GetAllDepts();
                    // A user without a department adds nothing in this branch, so the list stays
                    // empty, whereas the DeptData branch still adds the placeholder.
                    if (dept != null)
                    {
                        // Only the department itself and its direct children match on Parent.Id;
                        // departments further down the tree are not included.
                        List<DeptDTO> deptList = deptall.Where(m => (m.Parent?.Id) == (dept.Id) || m.Id == dept.Id).ToList();//查出当前部门和子部门
                        foreach (var deptDto in deptList)
                        {
                            // GetRepositories is called again for every department in deptList.
                            List<SelectListItem> repositorylist = (from e in excluedMain ? ServiceManagerFactory.CreateRepositoryService().GetRepositories().Where(r => !r.IsMain && r.DeptId == deptDto.Id) : ServiceManagerFactory.CreateRepositoryService().GetRepositories().Where(r => r.DeptId == deptDto.Id) // excluedMain表示 是否排除超级总账；去掉两个表示排除是主账簿 ，选中是子账簿
                                                                   select new SelectListItem
                                                                   {
                                                                       Value = e.Id.ToString(),
                                                                       Text = e.Name,
                                                                   }).ToList();
                            foreach (var selectListItem in repositorylist)
                            {
                                // Each repository is inserted at index 0, which reverses the
                                // order. With D1 holding R1 and R2 and D2 holding R3, the list
                                // becomes R3, R2, R1, and the placeholder inserted afterwards sits
                                // on top.
                                repositoryList.Insert(0, new SelectListItem()
                                {
                                    Value = selectListItem.Value,
                                    Text = selectListItem.Text,
                                });
                            }
                        }
                        repositoryList.Insert(0, new SelectListItem()
                        {
                            Value = defaultValue,
                            Text = defaultText
                        });
                    }
                }
                catch (UserNotExistException ex)
                {
                    repositoryList.Insert(0, new SelectListItem()
                    {
                        Value = defaultValue,
                        Text = defaultText
                    });
                }
            }
            // selectedValue is matched against the repository id text.
            var repositorys = new SelectList(repositoryList, "Value", "Text", selectedValue);

            return repositorys;
        }

        public static MvcHtmlString PageLinks(this HtmlHelper html, PagingInfo pagingInfo, Func<int, string> pageUrl)
        {
            StringBuilder result = new StringBuilder();
            // One element is made per page from 1 to TotalPages, so a TotalPages of 0 or less
            // gives an empty string. With TotalPages 3 and CurrentPage 2, the output is a link to
            // page 1, a span for page 2 and a link to page 3.
            for (int i = 1; i <= pagingInfo.TotalPages; i++)
            {
                TagBuilder tag;
                // The current page is a span rather than a link, so pageUrl is called only for the
                // other pages.
                if (i == pagingInfo.CurrentPage)
                {
                    tag = new TagBuilder("span");
                    tag.AddCssClass("selected");
                    tag.AddCssClass("btn-primary");
                }
                else
                {
                    tag = new TagBuilder("a");
                    tag.MergeAttribute("href", pageUrl(i));
                }
                tag.InnerHtml = i.ToString();
                // AddCssClass adds to any classes set above rather than replacing them, so the
                // current page carries selected, btn-primary and the btn classes together.
                tag.AddCssClass("btn btn-default");
                result.Append(tag.ToString());
            }
            return MvcHtmlString.Create(result.ToString());
        }

        public static MvcHtmlString ClientIdFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper, Expression<Func<TModel, TProperty>> expression)
        {
            // Returns the prefixed field id with dots turned into underscores, for example
            // Address_City for m => m.City inside an Address template. This matches the id
            // DataListInputFor generates for the same field.
            return MvcHtmlString.Create($"{htmlHelper.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldId(ExpressionHelper.GetExpressionText(expression))}");
        }

        #region DateTimeFormat
        /// <summary>
        /// 列表显示
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ToListString(this DateTime date)
        {
            string dateFormatString = "yyyy-MM-dd";
            // The setting is read on every call, so a change applies here at once, while
            // ToDetailString goes through the ten-minute cache below.
            if (ServiceManagerFactory.CreateSettingService().GetBoolValue(SettingKeyEnum.NeedTimeForCollectDateDefault))
            {
                dateFormatString = "yyyy-MM-dd HH:mm:ss";
            }
            return date.ToString(dateFormatString);
        }
        /// <summary>
        /// Holds the time of the last read. Its default is DateTime.MinValue, so the very first
        /// access always queries the setting service.
        /// </summary>
        private static DateTime NeedTimeForCollectDateFreshTime { get; set; }
        /// <summary>
        /// Holds the last value read. Being static, it is shared by every request in the
        /// application.
        /// </summary>
        private static bool NeedTimeForCollectDateTemp { get; set; } = false;
        private static bool NeedTimeForCollectDate
        {
            get
            {
                // The value is refreshed only when more than ten minutes have passed. If it was
                // read at minute 0 and the setting changed at minute 2, the change shows on the
                // first access after minute 10.
                if ((DateTime.Now - NeedTimeForCollectDateFreshTime).TotalMinutes > 10)
                {
                    NeedTimeForCollectDateTemp = ServiceManagerFactory.CreateSettingService().GetBoolValue(SettingKeyEnum.NeedTimeForCollectDate);
                    // The time is stamped after the read, so if GetBoolValue throws, the old stamp
                    // stays and the next access tries again.
                    NeedTimeForCollectDateFreshTime = DateTime.Now;
                }
                return NeedTimeForCollectDateTemp;
            }
        }
        /// <summary>
        /// 收集卡详情显示
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ToDetailString(this DateTime date)
        {
            string dateFormatString = "yyyy-MM-dd";
            // This uses the cached flag, so the format can lag a setting change by about ten
            // minutes.
            if (NeedTimeForCollectDate)
            {
                dateFormatString = "yyyy-MM-dd HH:mm:ss";
            }
            return date.ToString(dateFormatString);
        }
        /// <summary>
        /// 格式化显示
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ToFormatString(this DateTime date)
        {
            // The date-only format is fixed here and does not depend on any setting.
            return date.ToString("yyyy-MM-dd");
        }
        #endregion

        /// <summary>
        /// 忽略指详情示
        /// </summary>
        /// <param name="html"></param>
        /// <param name="archiveId"></param>
        /// <returns></returns>
        public static bool ExistsFingerIgnore(this HtmlHelper html, Guid archiveId)
        {
            // Guid.Empty returns false at once, without calling the registration service or the
            // database.
            if (archiveId == Guid.Empty)
            {
                return false;
            }
            try
            {
                var registration = ServiceManagerFactory.CreateRegistrationService(Guid.NewGuid()).GetTodayRegistration(archiveId, false);
                PowerContext context = new PowerContext()
                {

                };
                // A new PowerContext is created for this lookup; FingerIgnores is filtered by
                // today's registration id and the first match is taken.
                var fingerIgnore = context.FingerIgnores.Where(e => e.RegistrationId == registration.Id).FirstOrDefault();
                if (fingerIgnore == null)
                    return false;
                // The result is true only when the record's status is Apply; any other status, or
                // no record, gives false.
                return fingerIgnore.FingerIgnoreStatus == FingerIgnoreStatusEnum.Apply;
            }
            catch (Exception)
            {
                // Any exception, from the registration lookup or from the query, becomes false, so
                // callers cannot tell a failure from a missing record.
                return false;
            }

        }

        #region 英文数字转汉语数率

        /// <summary>
        /// 数字转大写
        /// </summary>
        /// <param name="html">string htmlHelper</param>
        /// <param name="num">数字</param>
        /// <returns>对应的大写</returns>
        public static string NumToCapitals(this HtmlHelper html, int num)
        {
            // Delegates to NumberToChinese, so only 1 to 20 produce text.
            return NumberToChinese(num);
        }
        /// <summary>
         ///  阿拉伯数字转换成中文字符串
         /// </summary>
         /// <param name="number">要转换的阿拉伯数字</param>
         /// <returns></returns>
        public static string NumberToChinese(int number)
        {
            string ChineseStr = string.Empty;
            // The switch runs on the decimal text. 1 through 20 map to their Chinese numerals,
            // while 0, negatives and anything above 20 fall to default and return an empty string,
            // so 21 gives "".
            switch (number.ToString())
            {
                case "1":
                    ChineseStr = "一";
                    break;
                case "2":
                    ChineseStr = "二";
                    break;
                case "3":
                    ChineseStr = "三";
                    break;
                case "4":
                    ChineseStr = "四";
                    break;
                case "5":
                    ChineseStr = "五";
                    break;
                case "6":
                    ChineseStr = "六";
                    break;
                case "7":
                    ChineseStr = "七";
                    break;
                case "8":
                    ChineseStr = "八";
                    break;
                case "9":
                    ChineseStr = "九";
                    break;
                case "10":
                    ChineseStr = "十";
                    break;
                case "11":
                    ChineseStr = "十一";
                    break;
                case "12":
                    ChineseStr = "十二";
                    break;
                case "13":
                    ChineseStr = "十三";
                    break;
                case "14":
                    ChineseStr = "十四";
                    break;
                case "15":
                    ChineseStr = "十五";
                    break;
                case "16":
                    ChineseStr = "十六";
                    break;
                case "17":
                    ChineseStr = "十七";
                    break;
                case "18":
                    ChineseStr = "十八";
                    break;
                case "19":
                    ChineseStr = "十九";
                    break;
                case "20":
                    ChineseStr = "二十";
                    break;
          
                default:
                    ChineseStr = "";
                    break;
            }
            return ChineseStr;
        }
    #endregion
    }
}
