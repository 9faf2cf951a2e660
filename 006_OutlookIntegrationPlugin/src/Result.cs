namespace OutlookIntegrationPlugin
{
    /// <summary>
    /// Result as the plug-in reads it, over the API's Result: Result.Ok(payload) or
    /// Result.Error(text), which converts to any Result&lt;T&gt;.
    /// </summary>
    public static class Result
    {
        public static Result<T> Ok<T>(T payload) => new Result<T>(AsteriskCallManagerPluginAPI.Result<T>.FromSuccess(payload));

        public static AsteriskCallManagerPluginAPI.Result Error(string errorContent) => AsteriskCallManagerPluginAPI.Result.FromError(errorContent);
    }

    /// <summary>
    /// A struct, so that "no result" can be a null Result&lt;T&gt;?.
    /// </summary>
    public readonly struct Result<T>
    {
        private readonly AsteriskCallManagerPluginAPI.Result<T> _result;

        public Result(AsteriskCallManagerPluginAPI.Result<T> result)
        {
            _result = result;
        }

        public bool IsError => _result.HasError;
        public T Payload => _result.Value;
        public string ErrorContent => _result.Message;

        public static implicit operator Result<T>(AsteriskCallManagerPluginAPI.Result error)
            => new Result<T>(AsteriskCallManagerPluginAPI.Result<T>.FromError(error.Message, error.Exception));
    }
}
