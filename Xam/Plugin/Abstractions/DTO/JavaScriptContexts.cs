/*
 * The call context has the fields that the page's NativeBridge.call sends: Name, CallId and
 * Payload. NativeBridge.onEvent reads an event's Name and Result, and a response reaches the
 * page's promise whole, as an object with Status and Result.
 */
namespace Xam.Plugin.Abstractions.DTO
{
    public class JavaScriptCallContext
    {
        public string Name { get; set; }

        public string CallId { get; set; }

        public object Payload { get; set; }
    }

    public class JavaScriptEventContext
    {
        public JavaScriptEventContext(string name, object result = null)
        {
            Name = name;
            Result = result;
        }

        public string Name { get; }

        public object Result { get; }
    }

    public class JavaScriptCallResponse
    {
        public JavaScriptCallResponse(string status, object result = null)
        {
            Status = status;
            Result = result;
        }

        public string Status { get; }

        public object Result { get; }
    }
}
