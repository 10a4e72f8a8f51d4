using System;

namespace CALNELIA.Web.Models
{
    /// <summary>Paging state for Html.PageLinks; pages are numbered from 1.</summary>
    public class PagingInfo
    {
        public int TotalItems { get; set; }
        public int ItemsPerPage { get; set; } = 20;
        public int CurrentPage { get; set; } = 1;
        public int TotalPages => ItemsPerPage <= 0 ? 0 : (int)Math.Ceiling((decimal)TotalItems / ItemsPerPage);
    }

    /// <summary>An address to go back to.</summary>
    public class UrlModel
    {
        public string Url { get; set; }
        public string ReturnUrl { get; set; }
    }

    /// <summary>Screen information that a client page posts (published to the ScreenInfo queue).</summary>
    public class ScreenInfo
    {
        public string Url { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string UserAgent { get; set; }
        public DateTime Created { get; set; }
    }
}
