/*
 * Writes colored console messages and resolves controller-specific loggers for MVC filters. Each
 * console method prints the message in its own color, then a separator line in dark green, and
 * then resets the console color. Each ResolveFilterLogger overload builds the closed type
 * ILogger<TController> from the filter context and asks the request's service provider for it.
 * That way log entries carry the controller's category. The static EventId properties hold only
 * default values until Config is called, so Config must run at startup before filters log with
 * them.
 */
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace TelteLin.Helpers
{
    public class LoggerHelper
    {
        /// <summary>
        /// 绿色主题
        /// </summary>
        public static void SuccessLog(string str)
        {
            // Success messages and their separator share the same dark green.
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine(str);
            Console.WriteLine("=========================================================");
            Console.ResetColor();
        }

        /// <summary>
        /// 红色主题
        /// </summary>
        public static void ErrorLog(string str)
        {
            Console.ForegroundColor = ConsoleColor.DarkRed;
            Console.WriteLine(str);
            // The separator is switched back to dark green so that every message type ends with
            // the same separator color.
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("=========================================================");
            Console.ResetColor();
        }

        /// <summary>
        /// 黄色主题
        /// </summary>
        public static void WarnrningLog(string str)
        {
            Console.ForegroundColor = ConsoleColor.DarkYellow;
            Console.WriteLine(str);
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("=========================================================");
            Console.ResetColor();
        }

        /// <summary>
        /// 彩色主题
        /// </summary>
        public static void DefaultLog(string str)
        {
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine(str);
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("=========================================================");
            Console.ResetColor();
        }

        /// <summary>
        /// 捕获认证类的name
        /// </summary>
        public static ILogger ResolveFilterLogger(AuthorizationFilterContext authorizationFilterContext)
        {
            // The as-cast yields null for descriptors that are not controller actions, so this
            // overload expects a controller action.
            var controllerTypeInfo =
                (authorizationFilterContext.ActionDescriptor as ControllerActionDescriptor).ControllerTypeInfo;
            // For an action on HomeController this builds ILogger<HomeController>, so the resolved
            // logger's category is that controller type.
            var genericLoggerType = typeof(ILogger<>).MakeGenericType(controllerTypeInfo);
            // GetService returns null when the type is not registered, and the cast keeps that
            // null, so callers should be ready for a null logger.
            var logger = (ILogger)authorizationFilterContext
                .HttpContext
                .RequestServices
                .GetService(genericLoggerType);
            return logger;
        }

        /// <summary>
        /// 捕获方法管道后置类的name
        /// </summary>
        public static ILogger ResolveFilterLogger(ActionExecutedContext actionExecutedContext)
        {
            // Here the controller type comes from the runtime type of the controller instance
            // rather than from the action descriptor.
            var genericLoggerType = typeof(ILogger<>).MakeGenericType(actionExecutedContext.Controller.GetType());
            var logger = (ILogger)actionExecutedContext
                .HttpContext
                .RequestServices
                .GetService(genericLoggerType);
            return logger;
        }

        /// <summary>
        /// 捕获方法管道前置类的name
        /// </summary>
        public static ILogger ResolveFilterLogger(ActionExecutingContext actionExecutingContext)
        {
            var genericLoggerType = typeof(ILogger<>).MakeGenericType(actionExecutingContext.Controller.GetType());
            var logger = (ILogger)actionExecutingContext
                .HttpContext
                .RequestServices
                .GetService(genericLoggerType);
            return logger;
        }

        /// <summary>
        /// 捕获异常管道的Logger类名
        /// </summary>
        public static ILogger ResolveFilterLogger(ExceptionContext exceptionContext)
        {
            var controllerTypeInfo =
                (exceptionContext.ActionDescriptor as ControllerActionDescriptor).ControllerTypeInfo;
            var genericLoggerType = typeof(ILogger<>).MakeGenericType(controllerTypeInfo);
            var logger = (ILogger)exceptionContext
                .HttpContext
                .RequestServices
                .GetService(genericLoggerType);
            return logger;
        }

        /// <summary>
        /// Each of these EventId properties stays default(EventId), with id 0 and no name, until
        /// Config assigns it.
        /// </summary>
        public static EventId CommonExcetionEvent { get; set; }

        public static EventId ExcetionEvent { get; set; }

        public static EventId AuthorEvent { get; set; }

        public static EventId ActionEndEvent { get; set; }

        public static EventId ActionStartEvent { get; set; }

        public static EventId ExceptionEvent { get; set; }

        public static EventId AuditEvent { get; set; }

        /// <summary>
        /// Sets the ids by filter stage: 100 for authorization, 200 and 300 for after and before
        /// actions, and 400 for exceptions. 401 and 402 are exception variants, and 500 is for
        /// auditing.
        /// </summary>
        public static void Config()
        {
            AuthorEvent = new EventId(100, "授权过滤器");
            ActionEndEvent = new EventId(200, "方法过滤器后置");
            ActionStartEvent = new EventId(300, "方法过滤器前置");
            ExceptionEvent = new EventId(400, "异常过滤器");
            AuditEvent = new EventId(500, "审计统计");
            CommonExcetionEvent = new EventId(401, "鉴权管道异常");
            ExcetionEvent = new EventId(402, "鉴权后续管道异常");
        }
    }
}
