// Stand-in for the Unibase platform's data classes, which can't be had: identity, requests and responses.
namespace Unibase.Platform.Data
{
    public class Identity
    {
        public long UserId { get; set; }
        public string SessionId { get; set; }
        public string PhotoUrl { get; set; }
        public long TenantId { get; set; }
    }

    public class ActionRequest
    {
        public Identity Identity { get; set; }
    }

    public class SelectRequest
    {
        public Identity Identity { get; set; }

        /// <summary>
        /// Makes a select request of the same caller as an action request.
        /// </summary>
        public static SelectRequest FromRequest(ActionRequest request) => new SelectRequest() { Identity = request.Identity };
    }

    public enum ResponseStatus
    {
        Success,
        Failed
    }

    public class SelectResponse<T>
    {
        public ResponseStatus Status { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
    }

    public class ActionResponse<T> : SelectResponse<T>
    {
        public string Code { get; set; }

        public static ActionResponse<T> CreateSuccessResponse(string message, T result) => new ActionResponse<T>() { Message = message, Result = result };

        public static ActionResponse<T> CreateErrorResponse(string code, string message) => new ActionResponse<T>() { Status = ResponseStatus.Failed, Code = code, Message = message };
    }

    public class ActionResponse : ActionResponse<object>
    {
        public static new ActionResponse CreateSuccessResponse(string message, object result) => new ActionResponse() { Message = message, Result = result };

        public static new ActionResponse CreateErrorResponse(string code, string message) => new ActionResponse() { Status = ResponseStatus.Failed, Code = code, Message = message };
    }
}
