/*
 * Serves cold chain monitoring records: Index lists a page of them, Create and Save add one,
 * ImportIndex, ExcelBatchImport and CsvBatchImport load them from uploaded files, and ChartShow
 * draws them as an ECharts chart. Each action gets its service from ServiceManagerFactory with the
 * current UserGuid and turns DTOs into ColdChainRecordModel through ModelTransfer. The write
 * actions never render a page themselves. They store a message in TempData and redirect, and the
 * target action copies that message into ViewBag.ErrorMsg. Save pairs with Create under the key
 * CreateMag, and the imports pair with ImportIndex under ImportMsg.
 */
using CALNELIA.DTO.Plasma.ColdChain;
using CALNELIA.Service;
using CALNELIA.Web.Areas.ColdChain.Models;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace CALNELIA.Web.Areas.ColdChain.Controllers
{
    /// <summary>
    /// Only authenticated users reach these actions; ViewPower gives BaseController the permission
    /// name for this controller.
    /// </summary>
    [Authorize]
    public class ColdChainRecordController : BaseController
    {
        public override String ViewPower { get { return "ColdChainRecordView"; } }

        /// <summary>
        /// Lists one page of records. The service filters by Crteria and the From–To range, returns
        /// Limit rows starting at Offset and reports the full match count through total, which is
        /// stored on the model so the page can show it.
        /// </summary>
        public ActionResult Index(QueryColdChainRecordModel model)
        {
            int total;
            var indexObj = CALNELIA.Service.ServiceManagerFactory.CreateColdChainRecordService(UserGuid).
                GetAllColdChainRecordList(model.Crteria,
                                          model.From,
                                          model.To,
                                          model.Offset,
                                          model.Limit,
                                          out total);
            var records = new List<ColdChainRecordModel>();
            if (indexObj.Count != 0)
            {
                foreach (var ccr in indexObj)
                {
                    var ccrModel = ModelTransfer.ColdChainRecordTransfer(ccr);
                    records.Add(ccrModel);
                }
            }
            model.Total = total;
            ViewBag.coldChainRecordList = records;
            ViewBag.QueryModel = model;
            // ImportMsg wins when both keys are set. Reading TempData consumes the message, so it
            // shows only once after the redirect that set it. If ImportMsg is set, CreateMag is
            // not read here and stays for a later request.
            ViewBag.ErrorMsg = TempData["ImportMsg"] ?? TempData["CreateMag"];
            return View(model);
        }

        /// <summary>
        /// 新建一行数据1
        /// </summary>
        /// <returns></returns>
        public ActionResult Create()
        {
            // Shows the message Save left behind; on a first visit TempData holds nothing and
            // ErrorMsg is null.
            ViewBag.ErrorMsg = TempData["CreateMag"];
            return View();
        }
        /// <summary>
        /// 新建一行数据2
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Save(ColdChainRecordModel model)
        {
            // Converts the posted model to a DTO and creates it, and a null return from the
            // service counts as failure. Either way the browser is redirected back to Create, so
            // refreshing that page does not post the record again.
            var service = CALNELIA.Service.ServiceManagerFactory.CreateColdChainRecordService(UserGuid);
            ColdChainRecordDto dto = ModelTransfer.ColdChainRecordTransfer(model);
            var result = service.CreateColdChainRecord(dto);
            if (result!=null)
            {
                TempData["CreateMag"] = "新建成功";
            }
            else
            {
                TempData["CreateMag"] = "新建失败";
            }
            return RedirectToAction("Create");
        }

        /// <summary>
        /// 导入数据1
        /// 1.写了一个方法获取所有监控点，将其传到View()
        /// </summary>
        /// <returns></returns>
        public ActionResult ImportIndex()
        {
            ColdChainRecordModel model = new ColdChainRecordModel();

            // Builds the monitor point choices from the configuration group Monitor, pairing each
            // entry's Value as key and Text as value. The Select projection is deferred and runs
            // when the view enumerates options.
            ViewBag.options = ServiceManagerFactory.CreateConfigurationService(Guid.Empty)
                                                   .GetConfiguratuinByGroup("Monitor")
                                                   .Select(e => new
                                                    {
                                                        key = e.Value,
                                                        value = e.Text
                                                    });

            ViewBag.ErrorMsg = TempData["ImportMsg"];
            return View(model);
        }
        /// <summary>
        /// 导入数据2
        /// 1.带参传入name用于保存对应的监控点
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ActionResult ExcelBatchImport(string name)
        {
            // Reads the upload from the multipart form field named file.
            var file = Request.Files["file"];

            //先用file参数判断空和无值情况
            if (file == null || file.ContentLength <= 0)
            {
                TempData["ImportMsg"] = "请选择要上传的Excel文件";
                return RedirectToAction("ImportIndex");
            }
            else
            {
                System.IO.Stream fileStream = file.InputStream;
                //需要一开始就检查文件类型
                //格式判断
                var filePath = System.IO.Path.GetExtension(file.FileName);
                System.Data.DataTable dt = new System.Data.DataTable();
                // The extension check is case-sensitive, so a file named data.XLSX is rejected
                // here.
                if (filePath != ".xls" && filePath != ".xlsx")
                {
                    TempData["ImportMsg"] = "只能上传xls或xlsx格式的文件";
                    return RedirectToAction("ImportIndex");
                }
                try
                {
                    //xls格式
                    if (filePath == ".xls")
                    {
                        // NPOI's HSSF reader opens the older binary .xls format and XSSF opens
                        // .xlsx. Both branches pass the workbook, the empty table and the monitor
                        // point name to the same ExcelImport service call.
                        NPOI.HSSF.UserModel.HSSFWorkbook hw = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);
                        dt = ServiceManagerFactory.CreateImportService(UserGuid).ExcelImport(dt, hw, name);
                    }
                    //xlsx格式
                    else if (filePath == ".xlsx")
                    {
                        NPOI.XSSF.UserModel.XSSFWorkbook hw = new NPOI.XSSF.UserModel.XSSFWorkbook(fileStream);
                        dt = ServiceManagerFactory.CreateImportService(UserGuid).ExcelImport(dt, hw, name);
                    }
                    // Reached only when opening the workbook and ExcelImport both return without
                    // throwing.
                    TempData["ImportMsg"] = "导入成功，请关闭";
                    return RedirectToAction("ImportIndex");

                }
                catch (Exception ex)
                {
                    // Any exception from opening the workbook or from the import lands here, and
                    // its message is appended to the failure text shown on ImportIndex.
                    TempData["ImportMsg"] = "导入失败，请关闭！" + ex.Message;
                    return RedirectToAction("ImportIndex");
                }
            }
        }
        /// <summary>
        /// Follows the same flow as ExcelBatchImport for CSV uploads, but the raw stream goes
        /// straight to CsvImport with the monitor point name and no workbook step.
        /// </summary>
        public ActionResult CsvBatchImport(string name)
        {
            var file = Request.Files["file"];

            //先用file参数判断空和无值情况
            if (file == null || file.ContentLength <= 0)
            {
                TempData["ImportMsg"] = "请选择要上传的CSV文件";
                return RedirectToAction("ImportIndex");
            }
            else
            {
                System.IO.Stream fileStream = file.InputStream;
                //需要一开始就检查文件类型
                //格式判断
                var filePath = System.IO.Path.GetExtension(file.FileName);
                System.Data.DataTable dt = new System.Data.DataTable();
                // Only .csv and .CSV pass; a mixed-case extension such as .Csv is rejected.
                if (filePath != ".CSV" && filePath != ".csv")
                {
                    TempData["ImportMsg"] = "只能上传CSV格式的文件";
                    return RedirectToAction("ImportIndex");
                }
                try
                {
                    dt = ServiceManagerFactory.CreateImportService(UserGuid).CsvImport(fileStream, name);
                    TempData["ImportMsg"] = "导入成功";
                    return RedirectToAction("ImportIndex");
                }
                catch (Exception ex)
                {
                    TempData["ImportMsg"] = "导入失败" + ex.Message;
                    return RedirectToAction("ImportIndex");
                }

            }

        }

        /// <summary>
        /// Loads every record matching Crteria and the From–To range, with no Offset or Limit, then
        /// builds ECharts options for the chosen monitor point. The view receives the record list,
        /// the query model and the options through ViewBag.
        /// </summary>
        public ActionResult ChartShow(QueryColdChainRecordModel model) {
            int total;
            IList<ColdChainRecordDto> records = CALNELIA.Service.ServiceManagerFactory.CreateColdChainRecordService(UserGuid).
                GetAllColdChainRecord(model.Crteria,
                                          model.From,
                                          model.To,
                                          out total);

            var recordModels = new List<ColdChainRecordModel>();
            if (records.Count != 0) {
                foreach (var record in records) {
                    var recordModel = ModelTransfer.ColdChainRecordTransfer(record);
                    recordModels.Add(recordModel);
                }
            }
            
            model.Total = total;
            ViewBag.coldChainRecordList = recordModels;
            ViewBag.QueryModel = model;
            //为图表生成Options，获取特定冷库特定时间的数据
            
            //根据监控点生成对应格式的Options
            var ChatOptions = new EChartOptions();
            // Crteria must equal one of the two monitor names exactly. Any other value keeps the
            // constructor's template options, which have no legend and no series, so ChatOptions
            // then carries no data.
            if (model.Crteria == "其他冷库温度监控") {
                //标题
                ChatOptions.title = new Title() { text = "温度监控" };
                //图例
                ChatOptions.legend = new Legend() { data = new List<String> {
                                                                    "温度(℃)",
                                                                    "设定温度(℃)"
                }
                };
                //网格
                ChatOptions.grid = new Grid()
                {
                    left = "3%",
                    right = "4%",
                    top = "12%",
                    bottom = "3%",
                    containLabel = true
                };
                //x轴设置
                ChatOptions.xAxis = new XAxis()
                {
                    type = "time",                                     
                };
                //y轴设置
                ChatOptions.yAxis = new YAxis()
                {
                    type = "value",
                };
                //系列列表
                ChatOptions.series =
                new List<object>() {
                    new {
                        // Each point is a [time string, number] pair, which suits the time x axis.
                        // Records with a blank Temperature are skipped, so this series and the
                        // setting series can differ in length. For example, Temperature "4.5"
                        // becomes RecordTime formatted yyyy-MM-dd HH:mm:ss paired with 4.5.
                        type = "line",
                        name = "温度(℃)",
                        stack = "none",
                        data = (from x in recordModels
                               where !String.IsNullOrWhiteSpace(x.Temperature)
                               select new List<object> {
                                   x.RecordTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                   float.Parse(x.Temperature),
                               }).ToList()
                    },
                    new {
                        type = "line",
                        name = "设定温度(℃)",
                        stack = "none",
                        data = (from x in recordModels
                                where !String.IsNullOrWhiteSpace(x.TemperatureSetting)
                                select new List<object> {
                                   x.RecordTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                   float.Parse(x.TemperatureSetting)
                               }).ToList()
                    }
                };
            }
            else if (model.Crteria == "QF205AE-TWD-203冷库温度监控")
            {
                //标题
                ChatOptions.title = new Title() { text = "温度监控" };
                //图例
                ChatOptions.legend = new Legend()
                {
                    data = new List<String> {
                        "温度(℃)",
                        "湿度(%RH)"
                    }
                };
                //网格
                ChatOptions.grid = new Grid()
                {
                    left = "3%",
                    right = "4%",
                    top = "12%",
                    bottom = "3%",
                    containLabel = true
                };
                //x轴设置
                ChatOptions.xAxis = new XAxis()
                {
                    type = "time",
                };
                //y轴设置
                ChatOptions.yAxis = new YAxis()
                {
                    type = "value",
                };
                //系列列表
                ChatOptions.series =
                new List<object>() {
                    new {
                        // This branch has the same shape as the first one, but its second series
                        // plots Humidity instead of TemperatureSetting. The legend lists the same
                        // names as the series so ECharts can link each entry to its line.
                        type = "line",
                        name = "温度(℃)",
                        stack = "none",
                        data = (from x in recordModels
                               where !String.IsNullOrWhiteSpace(x.Temperature)
                               select new List<object> {
                                   x.RecordTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                   float.Parse(x.Temperature),
                               }).ToList()
                    },
                    new {
                        type = "line",
                        name = "湿度(%RH)",
                        stack = "none",
                        data = (from x in recordModels
                                where !String.IsNullOrWhiteSpace(x.Humidity)
                                select new List<object> {
                                   x.RecordTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                   float.Parse(x.Humidity)
                               }).ToList()
                    }
                };
            }
            // Set after both branches, so an unrecognized Crteria still passes the template
            // options to the view.
            ViewBag.ChatOptions = ChatOptions;
            ActionResult result = View(model);
            return result;
        }
    }
}
