/*
 * Generic wrapper that pairs a payload of any type with a success flag.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace CALNELIA.Web.Controllers.API
{
    public class ApiReturnEntity<T>
    {
        public T Data { get; set; }
        public bool Success { get; set; }
    }
}
