namespace CALNELIA.Web.Models
{
    /// <summary>The JSON answer of a data action: the data and whether it was had.</summary>
    public class JsonResultObject<T>
    {
        public JsonResultObject(T data)
        {
            Data = data;
        }

        public bool Success { get; set; } = true;
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
