/*
 * Outcome types for operations. The base Result carries HasError, Message and Exception. Result<T>
 * adds a success Value, and Result<TSuccess, TError> adds a typed ErrorValue as well. The static
 * factories create a default instance, which starts as a success, and then overwrite its state
 * through the protected setters.
 */
using System;

namespace AsteriskCallManagerPluginAPI {
    public class Result {

        public virtual bool HasError { get; protected set; }
        public virtual string Message { get; protected set; }
        public virtual Exception Exception { get; protected set; }

        /// <summary>
        /// A new Result starts as a success with an empty Message and a null Exception.
        /// </summary>
        public Result() {
            SetSuccess();
        }

        /// <summary>
        /// Passing false gives an error with an empty Message and a null Exception.
        /// </summary>
        public Result(bool success) {
            if (success)
                SetSuccess();
            else
                SetError(string.Empty, null);
        }

        /// <summary>
        /// The exception must be non-null, because its Message is read here.
        /// </summary>
        public Result(Exception exception) {
            SetError(exception.Message, exception);
        }

        protected void SetError(string message, Exception exception) {
            HasError = true;
            Message = message;
            Exception = exception;
        }

        /// <summary>
        /// Exception is left as it was, not reset.
        /// </summary>
        protected void SetSuccess() {
            HasError = false;
            Message = string.Empty;
        }

        public static Result FromError(string errorMessage, Exception exception = null) {
            var result = new Result();
            result.SetError(errorMessage, exception);
            return result;
        }

        public static Result FromSuccess() {
            var result = new Result();
            result.SetSuccess();
            return result;
        }
        public static Result FromSuccess(string message) {
            var result = new Result();
            result.SetSuccess();
            // Set after SetSuccess, since SetSuccess clears Message to empty.
            result.Message = message;
            return result;
        }

    }

    public class Result<T> : Result {

        public T Value { get; set; }

        private void SetSuccess(T value) {
            HasError = false;
            Message = string.Empty;
            Value = value;
        }

        public static Result<T> FromSuccess(T value) {
            var result = new Result<T>();
            result.SetSuccess(value);
            return result;
        }

        /// <summary>
        /// Hides the base FromError so callers get a Result&lt;T&gt;; Value keeps default(T).
        /// </summary>
        public static new Result<T> FromError(string errorMessage, Exception exception = null) {
            var result = new Result<T>();
            result.SetError(errorMessage, exception);
            return result;
        }
    }

    public class Result<TSuccess, TError> : Result {

        public TSuccess Value { get; set; }
        public TError ErrorValue { get; set; }

        /// <summary>
        /// ErrorValue is not touched here.
        /// </summary>
        private void SetSuccess(TSuccess value) {
            HasError = false;
            Message = string.Empty;
            Value = value;
        }

        public static Result<TSuccess, TError> FromSuccess(TSuccess value) {
            var result = new Result<TSuccess, TError>();
            result.SetSuccess(value);
            return result;
        }

        protected void SetError(TError errorValue, string errorMessage, Exception exception) {
            HasError = true;
            ErrorValue = errorValue;
            Message = errorMessage;
            Exception = exception;
        }

        /// <summary>
        /// errorMessage defaults to null, so Message can be null here, unlike the empty string from
        /// the bool constructor.
        /// </summary>
        public static Result<TSuccess, TError> FromError(TError errorValue, string errorMessage = null, Exception exception = null) {
            var result = new Result<TSuccess, TError>();
            result.SetError(errorValue, errorMessage, exception);
            return result;
        }
    }
}
