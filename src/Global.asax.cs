/*
 * Starts the web application in order. It picks a data folder, routes TempData to Redis, maps Web
 * API, SignalR and MVC routes, seeds the database and schedules the background jobs. Each request
 * with a valid forms ticket gets a CustomPrincipal rebuilt from the ticket's JSON user data. An
 * unhandled error is logged with a short marker and rendered by ErrorPageController. ReviewLock
 * and ApplyList are static, so all requests of the app domain share them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using CALNELIA.Database;
using CALNELIA.Redis.Cache;
using CALNELIA.Utility.Enum;
using CALNELIA.Service.Quartz;
using CALNELIA.Utility;
using CALNELIA.Web.Controllers;
using CALNELIA.Web.Infrastructure;
using CALNELIA.Web.Infrastructure.Jobs;
using CALNELIA.Web.Jobs;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;

namespace CALNELIA.Web
{
    public class WebApiApplication : HttpApplication
    {
        /// <summary>
        /// Application-wide flag: one material review runs at a time.
        /// </summary>
        public static bool ReviewLock { get; set; }

        /// <summary>
        /// Ids of card applications being handled now.
        /// </summary>
        public static List<string> ApplyList { get; } = new List<string>();

        protected void Application_Start()
        {
            // CALNELIA_DATA, when set, moves the data out of the site; otherwise the site's
            // App_Data is used. DataDirectory must be set before the first PowerContext opens
            // below, so that |DataDirectory| in the connection string resolves to that folder.
            var dataDirectory = Environment.GetEnvironmentVariable("CALNELIA_DATA") ?? Server.MapPath("~/App_Data");
            System.IO.Directory.CreateDirectory(dataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            NLog.GlobalDiagnosticsContext.Set("LogDirectory", System.IO.Path.Combine(dataDirectory, "logs"));
            AreaRegistration.RegisterAllAreas();
            // TempData lives in Redis, apart for each database a site serves (MVC asks the resolver for its
            // ITempDataProvider; null leaves the rest as it is)
            var tempDataOptions = new RedisTempDataProviderOptions { KeyPrefix = "TempData:" + dataDirectory };
            // Each call for ITempDataProvider builds a new provider over the Session Redis
            // database; GetServices answers every type with an empty array.
            DependencyResolver.SetResolver(t => t == typeof(ITempDataProvider)
                ? new RedisTempDataProvider(tempDataOptions, RedisConnection.Database((int)DatabaseIndexEnum.Session)) : null,
                t => new object[0]);
            GlobalConfiguration.Configure(config =>
                config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional }));
            GlobalFilters.Filters.Add(new HandleErrorAttribute());
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // Hubs are mapped before the MVC routes, since routes match in order and the Default
            // pattern would otherwise take signalr requests.
            RouteTable.Routes.MapHubs();
            // src/Jobs is a folder, so "/Jobs" is not routed: the Jobs pages' URLs name their action
            RouteTable.Routes.MapRoute("Jobs", "Jobs/{action}", new { controller = "Jobs" }, new[] { "CALNELIA.Web.Controllers" });
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional },
                new[] { "CALNELIA.Web.Controllers" });
            // Seeding runs synchronously at startup; if it throws, Application_Start stops here
            // and none of the jobs below are registered.
            using (var context = new PowerContext())
            {
                DbInitializer.Seed(context);
            }
            // Each job's cron expression comes from the config key named after it; JobConfig.Start
            // runs only after all seven are registered.
            JobConfig.Register<ApplySyncJob>(ConfigHelper.GetStr("Job.ApplySyncJob.Cron"));
            JobConfig.Register<CreateRepositoryOutsJob>(ConfigHelper.GetStr("Job.CreateRepositoryOutsJob.Cron"));
            JobConfig.Register<RejectOverAgePersonsJob>(ConfigHelper.GetStr("Job.RejectOverAgePersonsJob.Cron"));
            JobConfig.Register<UpdateRegularArchiveJob>(ConfigHelper.GetStr("Job.UpdateRegularArchiveJob.Cron"));
            JobConfig.Register<PlasmaStatusSyncJob>(ConfigHelper.GetStr("Job.PlasmaStatusSyncJob.Cron"));
            JobConfig.Register<ScrapPlasmaJob>(ConfigHelper.GetStr("Job.ScrapPlasmaJob.Cron"));
            JobConfig.Register<CreateMissingSamplesJob>(ConfigHelper.GetStr("Job.CreateMissingSamplesJob.Cron"));
            JobConfig.Start();
        }

        /// <summary>An unhandled error is logged with a marker and answered by ErrorPageController.Error.</summary>
        protected void Application_Error(object sender, EventArgs e)
        {
            var exception = Server.GetLastError();
            // The first 12 hex digits of a new Guid, e.g. "3f2a9c01b7de"; the same marker goes
            // into the log entry and to the error page's route data, so one can be matched to the
            // other.
            var marker = Guid.NewGuid().ToString("N").Substring(0, 12);
            NLog.LogManager.GetCurrentClassLogger().Error(exception, "Unhandled error, marker " + marker);
            // ClearError keeps ASP.NET from rendering its own error page, and Response.Clear drops
            // partial output before ErrorPageController writes.
            Server.ClearError();
            Response.Clear();
            var routeData = new RouteData();
            routeData.Values["controller"] = "ErrorPage";
            routeData.Values["action"] = "Error";
            routeData.Values["statusCode"] = (exception as HttpException)?.GetHttpCode() ?? 500;
            routeData.Values["exception"] = exception;
            routeData.Values["marker"] = marker;
            ((IController)new ErrorPageController()).Execute(new RequestContext(new HttpContextWrapper(Context), routeData));
        }

        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            var cookie = Request.Cookies[FormsAuthentication.FormsCookieName];
            // Without a non-empty cookie, or with a ticket that decrypts to null or has expired,
            // User is left as the pipeline set it.
            if (cookie == null || string.IsNullOrEmpty(cookie.Value)) return;
            var ticket = FormsAuthentication.Decrypt(cookie.Value);
            if (ticket == null || ticket.Expired) return;
            // UserData is parsed as a CustomPrincipalSerializeModel; the identity name comes from
            // the ticket, while UserName, User and IsAdmin come from the model.
            var model = JsonConvert.DeserializeObject<CustomPrincipalSerializeModel>(ticket.UserData);
            HttpContext.Current.User = new CustomPrincipal(ticket.Name)
            {
                UserName = model.UserName,
                User = model.User,
                IsAdmin = model.IsAdmin
            };
        }
    }
}
