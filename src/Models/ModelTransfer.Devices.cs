/*
 * Converts device info, acceptance and check records between DTOs and page models. The
 * DTO-to-model conversions call each other: device info converts its checks and its acceptance, an
 * acceptance converts the device info of each item, and a check converts its device info. The
 * model-to-DTO direction is Copy alone.
 */
using System.Linq;
using CALNELIA.DTO.Plasma.Devices;
using CALNELIA.Web.Areas.Devices.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        public static DeviceInfoModel DeviceInfoTransfer(DeviceInfoDTO dto)
        {
            var model = Copy<DeviceInfoModel>(dto);
            // A null from Copy ends the conversion with null before any nested member of the DTO
            // is read.
            if (model == null) return null;
            // A null DeviceChecks list stays null rather than becoming an empty list.
            model.DeviceChecks = dto.DeviceChecks?.Select(DeviceCheckTransfer).ToList();
            model.DeviceAccept = DeviceAcceptTransfer(dto.DeviceAccept);
            return model;
        }

        public static DeviceInfoDTO DeviceInfoTransfer(DeviceInfoModel model) => Copy<DeviceInfoDTO>(model);

        public static DeviceAcceptModel DeviceAcceptTransfer(DeviceAcceptDTO dto)
        {
            var model = Copy<DeviceAcceptModel>(dto);
            if (model == null) return null;
            model.DeviceAcceptItems = dto.DeviceAcceptItems?.Select(i =>
            {
                var item = Copy<DeviceAcceptItemModel>(i);
                item.DeviceInfo = DeviceInfoTransfer(i.DeviceInfo);
                return item;
            }).ToList();
            return model;
        }

        public static DeviceCheckModel DeviceCheckTransfer(DeviceCheckDTO dto)
        {
            var model = Copy<DeviceCheckModel>(dto);
            if (model != null) model.DeviceInfo = DeviceInfoTransfer(dto.DeviceInfo);
            return model;
        }

        public static DeviceCheckDTO DeviceCheckTransfer(DeviceCheckModel model) => Copy<DeviceCheckDTO>(model);
    }
}
