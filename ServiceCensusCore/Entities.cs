/*
 * Request, response and result shapes for the JSON endpoints. A failure carries a list of
 * ErrorCode built by HelpersTools.GetErrorCode, whose Id is written as the enum name.
 * FindIdRequest.Validate collects one message per missing field into a ValidationResult.
 */
using System.Collections.Generic;
using Entities.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Entities
{
    public enum ErrorId
    {
        LoadFailed,
        ModelInvalid
    }

    public class ErrorCode
    {
        /// <summary>
        /// Makes Newtonsoft write the enum name rather than its number, so the JSON carries
        /// ModelInvalid instead of 1, which the tests read back as a string.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ErrorId Id { get; set; }
        public string[] Messages { get; set; }
    }

    public static class HelpersTools
    {
        /// <summary>
        /// Wraps one ErrorCode in a new list and uses the params array as Messages, so a call with
        /// no messages gives an empty array, not null.
        /// </summary>
        public static IList<ErrorCode> GetErrorCode(ErrorId errorId, params string[] messages)
        {
            return new List<ErrorCode> { new ErrorCode { Id = errorId, Messages = messages } };
        }
    }
}

namespace Entities.Common
{
    public class OperationResult
    {
        public bool Result { get; set; }
        public IList<ErrorCode> ErrorCodes { get; set; }
    }

    public class OperationResult<T> : OperationResult
    {
        public T Data { get; set; }
    }

    public class ValidationResult
    {
        /// <summary>
        /// True only when Messages is empty. Reading it while Messages is null throws, which cannot
        /// happen for results that come from Validate.
        /// </summary>
        public bool IsOk
        {
            get { return Messages.Length == 0; }
        }

        public string[] Messages { get; set; }
    }
}

namespace Entities.Request
{
    public class FindIdRequest
    {
        public string UserName { get; set; }
        public string ProjectName { get; set; }
        public string Location { get; set; }

        /// <summary>
        /// UserName, ProjectName and Location are required; Messages names each one missing.
        /// </summary>
        public ValidationResult Validate()
        {
            // Each check is independent, so a request missing both UserName and Location gets two
            // messages in that order.
            var messages = new List<string>();
            if (string.IsNullOrEmpty(UserName))
            {
                messages.Add("UserName is required.");
            }
            if (string.IsNullOrEmpty(ProjectName))
            {
                messages.Add("ProjectName is required.");
            }
            if (string.IsNullOrEmpty(Location))
            {
                messages.Add("Location is required.");
            }
            return new ValidationResult { Messages = messages.ToArray() };
        }
    }
}

namespace Entities.Response
{
    public class FindIdResponse
    {
        public IList<string> IdCollection { get; set; }
    }
}
