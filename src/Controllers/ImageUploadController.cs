/*
 * Saves one uploaded image into a per-category folder under ~/Images and returns its site path as
 * JSON, or a JSON message naming the check that failed.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Controllers
{
    public class ImageUploadController : BaseController
    {
        public override string ViewPower => "";

        [HttpPost]
        public ActionResult Save()
        {
            if (Request.Files.Count == 0 || Request.Form == null || !Request.Form.AllKeys.Any(k => k == "Category"))
            {
                return Json("请核对请求参数，没有 Category");
            }

            var file = Request.Files[0];
            var category = default(CategoryEnum);
            // Category must name a CategoryEnum member; the parsed value becomes the folder name.
            if (Request.Form != null && !Enum.TryParse(Request.Form["Category"], out category))
            {
                return Json("请核对请求参数，Category 转换出错");
            }

            var saveUrl = $"/Images/{category.ToString()}";

            var value = Server.MapPath($"~{saveUrl}");

            if (!Directory.Exists(value))
            {
                Directory.CreateDirectory(value);
            }

            if (file == null) return Json("请核对请求参数，没有上传文件");

            var extension = Path.GetExtension(file.FileName);
            // Only the extension is checked: ".png" maps to "image/png" and passes, ".txt" maps to
            // "text/plain" and is refused.
            if (string.IsNullOrEmpty(extension) ||
                !MimeMapping.GetMimeMapping("file" + extension).StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                return Json("请核对请求参数，上传文件不是图片");
            }

            // A fresh GUID name keeps uploads with the same original name from overwriting each
            // other.
            var fileName = $"{Guid.NewGuid()}{extension}";

            file.SaveAs(Path.Combine(value, fileName));
            return Json(Path.Combine(saveUrl, fileName));
        }
    }
}
