/*
 * Sets the cold chain query defaults: criteria and read-card controls hidden, timestamp shown
 * instead of time, and a range covering this month. On day 17, AddDays(-16) reaches day 1 and Date
 * clears the time, while To adds a month and subtracts a second, giving the month's last day at
 * 23:59:59.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.ColdChain.Models
{
    public class QueryColdChainRecordModel: BaseQueryModel
    {
        public QueryColdChainRecordModel() {
            //控制是否显示右上角的各种操作
            ShowCrteria = false;
            ShowReadCardButton = false;
            //查询起始时间设定为本月1号零点
            From = DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date;
            //查询结束时间设定为本月月底23:59:59
            To = DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date
                                                        .AddMonths(1)
                                                        .AddSeconds(-1);
            ShowTime = false;
            ShowTimeStamp = true;
        }
    }
}
